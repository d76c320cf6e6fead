namespace Selmelio.Core
{
    /// <summary>
    /// An object whose text form, from ToString, is its value.
    /// </summary>
    public interface iStringable
    {
        string ToString();
    }
}
