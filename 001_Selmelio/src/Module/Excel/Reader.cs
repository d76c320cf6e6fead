/*
 * Reads the first sheet of a workbook into a DICT of rows, each row a DICT keyed by slugged
 * heading or zero-based column index. SetKeys scans row 1 to fix the column keys. ToDICT then
 * walks rows from 2 until four blank rows in a row, and finally removes those four.
 */
using System;
using System.Collections.Generic;

using IO = System.IO;
using Linq = System.Linq;

using Selmelio.Core;
using Selmelio.OfficeOpenXml;

namespace Selmelio.Module.Excel
{
	public class Reader
	{
		private EXCEL API;
		private DICT GRID;
		private string URL;
		private bool HEADINGSROW;
    private DICT KEYS;

    public Reader(EXCEL fAPI, string fURL, bool fFirstRowIsHeadings)
    {
      API = fAPI;
      GRID = new DICT();
      URL = API.CONTEXT.FileSystem.EnsureLocalPath(fURL);
      HEADINGSROW = fFirstRowIsHeadings;
    }

    private void SetKeys(ExcelWorksheet fWorkSheet)
    {
      KEYS = new DICT();
      bool range = true;
      int col = 1;
      int blanks = 0;
      // The scan ends at the second empty cell in row 1, with or without headings.
      while (range)
      {
        // 1. get value
        dynamic value = fWorkSheet.Cells[1, col].Value;
        // 2. add key
        if (value == null)
        {
          // blanks is never reset, so the scan stops at the second empty cell overall. For
          // example, Name, empty, Age, empty gives keys for columns 1 to 4, and Age is still read.
          blanks++;
          if (blanks == 2)
            range = false;
          // An empty heading gets its zero-based index as key, even in headings mode.
          KEYS[col] = col - 1;
        }
        else if (HEADINGSROW)
        {
          KEYS[col] = ((string)value.ToString()).ToSlug();
        }
        else
        {
          KEYS[col] = col - 1;
        }

        col++; //increment for next column
      }
    }

    private string Key(int fCol)
    {
      // Takes a zero-based column and reads the one-based KEYS entry; callers pass col - 1.
      return KEYS[fCol + 1].ToString();
    }

    public DICT ToDICT()
    {
      // 0. Setup: Load Excel & OpenSheet
      IO.FileInfo uploadFile = new IO.FileInfo(URL);
      ExcelPackage Package = new ExcelPackage(uploadFile);
      ExcelWorksheet xlWorksheet = Package.Workbook.Worksheets[1];
      // 1. Collect all Keys
      SetKeys(xlWorksheet);

      DICT dict = new DICT(true);
      int startCol = 1; //always start at "The Top"
      // Count includes the empty column that ended the scan, so the loop reads only columns 1 to
      // Count - 1.
      int totalcols = KEYS.Count();
      int row = 2; // assume first row is column names
      int blankrows = 0;

      // Scan Loop
      while (blankrows < 4)
      {
        // Row 2 is stored under key 1, because row - 1 equals row - startCol.
        dict[row - 1] = new DICT();
        int col = 1;
        int blanks = 0;
        for (; col < totalcols; col++)
        {
          dynamic value = xlWorksheet.Cells[row, col].Value;
          if (value == null)
          {
            dict[row - startCol][Key(col - 1)] = string.Empty;
            blanks++;
          }
          else
          {
            dict[row - startCol][Key(col - 1)] = value;
          }
        }
        // A row is blank only when every read cell was null.
        if (blanks == totalcols - 1)
        { blankrows++; }
        else
        { blankrows = 0; }
        blanks = 0;
        row++;
      }

      // Clean Up
      {
        // remove the trailing blank rows
        int count = startCol + 4; for (int r = 2; r <= count; r++) { dict.Remove((row - r).ToString()); }
      }

      return dict;
    }
	}
}
