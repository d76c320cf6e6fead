namespace Selmelio.Sitepages.CMS
{
    /// <summary>
    /// Marks the type a collection of several item types makes for a record whose type is not
    /// given or not known.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class DefaultAttribute : Attribute
    {
    }
}
