/*
 * Builds Excel workbooks for a website: settings backed by the "excel-settings" datastore, and
 * extension methods that turn a sequence of class instances into a worksheet, either saved to a
 * local file or sent as an .xlsx download. Both export paths create a File and call AddWorksheet,
 * which calls Set. Set picks the public properties of simple types, moves a few well-known ones to
 * the front and loads the rows starting at A1. The date helpers apply a fixed month-first display
 * format with right alignment.
 */
using Selmelio.OfficeOpenXml;
using Selmelio.OfficeOpenXml.DataValidation;
using Selmelio.OfficeOpenXml.Style;
using Selmelio.OfficeOpenXml.Table;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Selmelio.Module.Excel
{
    public class API
    {
        public const string Module = "Excel";

        public iWebsite Application
        {
            get;
        }
        private Lazy<Settings> _Settings
        {
            get;
        }
        public Settings Settings
        {
            get
            {
                return _Settings.Value;
            }
        }

        public API(iWebsite application)
        {
            this.Application = application;
            // The constructor does not read settings; the datastore lookup in SettingsGetter runs
            // on the first access to the Settings property, through the lazy wrapper.
            this._Settings = ApplicationExtensions.GetLazy<Settings>(new Func<Settings>(SettingsGetter));
        }
        private Settings SettingsGetter()
        {
            // Uses the same identifier as Settings.Spid, but written as a literal, so the two
            // strings must be kept in step.
            return new Settings(this, Application.Datastores.GetOrCreate("excel-settings").Items.FirstOrCreate());
        }


    }

    public static class APIExtensions
    {
        /// <summary>
        /// One API instance is shared by the whole process. It is built from whichever iWebsite
        /// first calls ExcelAPI, and every later call gets that same instance, even when it passes
        /// another application.
        /// </summary>
        private static API API = null;
        static object APIInitializationLocker = new object();
        /// <summary>
        /// Only properties whose type exactly equals one of these are exported, so nullable forms
        /// such as int?, enums, decimals and every other type are left out of the sheet.
        /// </summary>
        static List<Type> ExportablePropertyTypes { get; } = new List<Type>()
            {
                typeof(int),
                typeof(string),
                typeof(bool),
                typeof(double),
                typeof(long),
                typeof(DateTime)
            };
        static Type NotExportableAttribute = typeof(Selmelio.Core.NotExportableAttribute);
        public static API ExcelAPI(this iWebsite application)
        {
            if (API != null)
            {
                return API;
            }

            lock (APIInitializationLocker)
            {
                //double null check in case the variable was set before we locked.
                if (API != null)
                {
                    return API;
                }

                return API = new API(application);
            }
        }

        public static AsyncResult WriteExcelFile<T>(this IEnumerable<T> items, iWebsite website, string url)
            where T : class
        {
            var file = new File();
            file.AddWorksheet("items", items);
            return file.SaveTo(new System.IO.FileInfo(website.FILESYSTEM.castLocalFile(url)));
        }
        public static void DownloadAsExcel<T>(this IEnumerable<T> items, WebsiteRequest req, string name)
            where T : class
        {
            var file = new File();
            file.AddWorksheet(name, items);
            // The name is used both as the worksheet name and, with .xlsx appended, as the
            // download file name.
            file.SendAs(req, name + ".xlsx");
        }

        public static ExcelWorksheet AddWorksheet<T>(this File file, string name, IEnumerable<T> items)
              where T : class
        {
            ExcelWorksheet worksheet = file.WorkSheets.Add(name);
            worksheet.Set(items);
            return worksheet;
        }

        /// <summary>
        /// Puts the month before the day and uses a 24-hour clock; only the display changes, not
        /// the stored cell value.
        /// </summary>
        public static void SetAsDateTimeFormat(this ExcelColumn column)
        {
            column.Style.Numberformat.Format = "MM/dd/yyyy HH:mm";
            column.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
        }
        public static void SetAsDateTimeFormat(this ExcelRange range)
        {
            range.Style.Numberformat.Format = "MM/dd/yyyy HH:mm";
            range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
        }

        public static void SetAsDateFormat(this ExcelColumn column)
        {
            column.Style.Numberformat.Format = "MM/dd/yyyy";
            column.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
        }
        public static void SetAsDateFormat(this ExcelRange column)
        {
            column.Style.Numberformat.Format = "MM/dd/yyyy";
            column.Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
        }


        public static void Set<T>(this ExcelWorksheet worksheet, IEnumerable<T> items)
            where T : class
        {
            var type = typeof(T);

            var properties = type.GetProperties()
                .Where(m => ExportablePropertyTypes.Contains(m.PropertyType) && m.IsDefined(NotExportableAttribute) == false)
                .ToList();

            // The three moves run IsEnabled, then Name, then Id, so each one lands ahead of the
            // previous one and the leading columns read Id, Name, IsEnabled when all three exist.
            var isEnabled = properties.FirstOrDefault(m => m.Name == "IsEnabled");
            // Move to Front If Defined.
            if (isEnabled != null)
            {
                properties.SetListOrder(isEnabled, null);
            }

            var name = properties.FirstOrDefault(m => m.Name == "Name");
            // Move to Front If Defined.
            if (name != null)
            {
                properties.SetListOrder(name, null);
            }

            var id = properties.FirstOrDefault(m => m.Name == "Id");
            // Move to Front If Defined.
            if (id != null)
            {
                properties.SetListOrder(id, null);
            }


            // Rows are loaded with a header row at A1 and the Medium1 table style. If loading or
            // formatting fails, the exception text is written into A1 and nothing is thrown to the
            // caller.
            try
            {
                // add to cells
                worksheet.Cells["A1"].LoadFromCollection(
                    items,
                    true,
                    TableStyles.Medium1,
                    BindingFlags.Public | BindingFlags.Instance,
                    properties.ToArray());

                //columns
                var type_dateTime = typeof(DateTime);
                // Worksheet columns are 1-based and follow the order of the property list, so
                // index is incremented before use. The first property is column 1 (A), and a
                // DateTime third in the list formats column 3 (C).
                int index = 0;
                foreach (var property in properties)
                {
                    index++;
                    if (property.PropertyType == type_dateTime)
                    {
                        worksheet.Column(index).SetAsDateTimeFormat();
                    }
                }
            }
            catch (Exception e)
            {
                worksheet.Cells["A1"].Value = e.ToString();
            }//end try
        }
    }



        /// <summary>
        /// Wraps the item from the "excel-settings" store through OfItem and keeps a reference to
        /// the API that owns it.
        /// </summary>
        public class Settings : OfItem
    { 
        public const string Spid = "excel-settings";

        API API
        {
            get;
        }

        public Settings(API api, DatastoreItem item)
            : base(item)
        {
            API = api;
        }
    }
}
