/*
 * Collects cell values into an in-memory grid keyed by row and then by column number, and writes
 * that grid into the first worksheet of a lazily created Excel package on Save. Read turns a batch
 * of row dictionaries into grid rows, with row 1 holding header labels and data starting at row 2.
 * CURSOR_Y carries on across calls, so later batches continue below earlier ones. Column numbers
 * are fixed from the first batch by SetColumnKeys.
 */
using Selmelio.Core;
using Selmelio.OfficeOpenXml;
using System.IO;

namespace Selmelio.Module.Excel;

public class Writer
{
    EXCEL API;
    DICT GRID;
    ExcelPackage PACKAGE;
    /// <summary>
    /// Maps each source key to its 1-based column number; once set it is never rebuilt.
    /// </summary>
    DICT COLUMNKEYS;
    int CURSOR_Y;
    public Writer(EXCEL fAPI)
    {
        API = fAPI;
        GRID = new DICT();
    }
    public void Read(DICT fRows)
    {
        GRID = new DICT();
        if (COLUMNKEYS == null) { SetColumnKeys(fRows); }
        foreach (DICT ROW in fRows)
        {
            GRID[CURSOR_Y] = new DICT();
            // Only keys already in COLUMNKEYS are copied, so keys that first appear in a later
            // batch are not written.
            foreach (string k1 in COLUMNKEYS.K())
            {
                string k2 = COLUMNKEYS[k1].ToString();
                GRID[CURSOR_Y][k2] = ROW[k1];
            }
            CURSOR_Y++;
        }
    }
    void SetColumnKeys(DICT fRows)
    {
        if (COLUMNKEYS == null)
        {
            COLUMNKEYS = new DICT();
            GRID[1] = new DICT();
            CURSOR_Y = 2;
        }
        // Numbers keys by first appearance across all rows: rows {a,b} then {b,c} give a=1, b=2,
        // c=3.
        int i = 1;
        foreach (DICT r in fRows)
        {
            foreach (string k1 in r.K())
            {
                if (!COLUMNKEYS.Exists(k1))
                {
                    COLUMNKEYS[k1] = i;
                    GRID[1][i] = k1;
                    i++;
                }
            }
        }
    }
    public void Cell(int fRow, string fColumn, object fValue) { Row(fRow)[fColumn] = fValue; }
    DICT Row(int fRow)
    {
        if (!GRID.Exists(fRow)) { GRID[fRow] = new DICT(); }
        return GRID[fRow];
    }
    public void Save(string fURL)
    {
        var package = GetPackage();
        var worksheet = GetWorksheet(package);
        GridToWorksheet(worksheet);

        string path = API.CONTEXT.FileSystem.EnsureLocalPath(fURL);
        FileInfo f = new FileInfo(path);
        package.SaveAs(f);
    }
    void GridToWorksheet(ExcelWorksheet fWorksheet)
    {
        foreach (string i in GRID.K())
        {
            foreach (string key in GRID[i].K())
            {
                // Grid keys come back from K() as strings, so both are converted to integers for
                // the worksheet's row and column.
                fWorksheet.Cells[i.ToInteger(), key.ToInteger()].Value = GRID[i][key];
            }
        }
    }
    ExcelPackage GetPackage()
    {
        if (PACKAGE == null) { PACKAGE = new ExcelPackage(); }
        return PACKAGE;
    }
    ExcelWorksheet GetWorksheet()
    {
        var package = GetPackage();
        return GetWorksheet(package);
    }
    ExcelWorksheet GetWorksheet(ExcelPackage fPackage)
    {
        int worksheetCount = fPackage.Workbook.Worksheets.Count;
        if (worksheetCount == 0) { fPackage.Workbook.Worksheets.Add("Default"); }
        return fPackage.Workbook.Worksheets[1];
    }
}
