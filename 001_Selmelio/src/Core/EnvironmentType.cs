namespace Selmelio.Core
{
    /// <summary>
    /// The kind of installation an environment is. It is kept in the configuration by its
    /// upper-case name; an unset or unknown name reads as Undefined.
    /// </summary>
    public enum EnvironmentType
    {
        Undefined = 0,
        Development = 1,
        Staging = 2,
        Production = 3
    } // EnvironmentType
} // Selmelio.Core
