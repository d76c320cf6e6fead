namespace Selmelio.Core
{
    /// <summary>
    /// Marks a property that exports (of items, to spreadsheets) leave out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class NotExportableAttribute : Attribute
    {
    }
}
