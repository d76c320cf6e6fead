/*
 * Holds an ExcelPackage, either empty or loaded from a file, that is created only when first used,
 * and exposes its workbook and sheets for subclasses to fill. SaveTo runs the overridable Process
 * hook and auto-fits each sheet's columns. It then removes any existing target file, creates the
 * folder if needed, saves and disposes the package. SendAs saves to a random temporary path,
 * streams that file to the web request under the given name, deletes the temp file and ends the
 * request.
 */
using System;
using IO = System.IO;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.OfficeOpenXml;

namespace Selmelio.Module.Excel
{
  public class File
  {
    public File()
    {
      _Package = ApplicationExtensions.GetLazy(() => { return new ExcelPackage(); });
    }

    public File(IO.FileInfo file)
    {
      _Package = ApplicationExtensions.GetLazy(() => { return new ExcelPackage(file); });
    }

    private System.Lazy<ExcelPackage> _Package { get; }
    public ExcelPackage Package { get { return _Package.Value; } }
    public ExcelWorkbook WorkBook { get { return Package?.Workbook; } }
    public ExcelWorksheets WorkSheets
    {
      get { return WorkBook?.Worksheets; }
    }

    public ExcelWorksheet AddSheet(string name)
    {
      return WorkSheets?.Add(name);
    }

    public AsyncResult SaveTo(IO.FileInfo file)
    {
      Process();
      AutoFitColumns();
      if (file.Exists)
      {
        try { file.Delete(); }
        catch (Exception e)
        {
          // Failure is returned as a result instead of thrown, and nothing is saved.
          return new AsyncResult("file already exists and could not overwrite because " + e.Message);
        }
      }
      if (!IO.Directory.Exists(file.DirectoryName))
      {

        try { IO.Directory.CreateDirectory(file.DirectoryName); }
        catch (Exception e)
        {
          return new AsyncResult("error creating directory because " + e.Message);
        }
      }
      Package.SaveAs(file);
      Package.Dispose();
      return AsyncResult.Success;
    }

    public void SendAs(WebsiteRequest req, string filename)
    {
      iWebsite WEBSITE = Website.INSTANCE;
      // 1. Save Path
      string path = WEBSITE.FILESYSTEM.EnsureLocalPath("/files/temp/" + Selmelio.Core.StringExtensions.RandomString(4));
      IO.FileInfo temp = new IO.FileInfo(path);
      SaveTo(temp);
      // 2. Send
      FileSender fs = new FileSender(req, temp.FullName, filename);
      // With this off, the request stays open until req.End below, after the temp file is removed.
      fs.EndAfater = false;
      fs.Send();
      fs = null;
      // A failed delete is ignored because the file has already been sent.
      try { temp.Delete(); }
      catch { }
      req.End();
    }

    /// <summary>
    /// Runs first in SaveTo, so sheets a subclass fills here are auto-fitted and saved.
    /// </summary>
    public virtual void Process()
    {

    }

    private void AutoFitColumns()
    {
      if (WorkSheets == null) return;

      try
      {
        foreach (ExcelWorksheet w in WorkSheets)
          if (w != null)
            w.Cells[w.Dimension.Address].AutoFitColumns();
      }
      catch { }
    }
  }
}
