/*
 * Contract for readers that expose an Excel worksheet.
 */
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using Selmelio.OfficeOpenXml;

namespace Selmelio.Module.Excel;
public interface IFileReader
{
    ExcelWorksheet WorkSheet { get; }
}
