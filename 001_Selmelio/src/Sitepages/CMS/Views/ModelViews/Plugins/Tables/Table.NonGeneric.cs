#nullable enable

using HtmlAgilityPack;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables
{
    /// <summary>
    /// Base class for table plugins which work like HTML tables.
    /// </summary>
    public abstract class Table
    {
        public Table() { }

        public static class Hooks
        {
            /// <summary>
            /// Default row cap for paged tables; the Maximum checks treat zero as no paging.
            /// </summary>
            public static int DefaultMaximumRows { get; set; } = 200;
        }

        public Types Type { get; internal set; }


        public enum Types
        {
            /// <summary>
            /// represents a regular table
            /// </summary>
            Table,

            /// <summary>
            /// represents a table configured to work with DataTables
            /// https://datatables.net/
            /// </summary>
            DataTable,
        }

        /// <summary>
        /// Empty by default; subclasses add scripts and styles emitted as table attributes.
        /// </summary>
        public virtual string[] JavascriptResourcePaths() => new string[] { };
        public virtual string[] CssResourcePaths() => new string[] { };
    }
}
