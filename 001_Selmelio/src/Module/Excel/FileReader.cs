/*
 * Base for importing rows from the first sheet of an .xlsx file, with row 1 skipped. A subclass
 * turns each row number into an item through CreateInstance, and the item reads typed column
 * values back through the reader's WorkSheet. Read validates first and returns only items whose
 * own IsValid is true. Process skips validation and passes every row number, through a
 * ConcurrentBag and its Process extension with the logger, to the callback. Messages go to an
 * Errors list that a caller can supply.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;


using IO = System.IO;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Excel
{
  public abstract class FileReaderItem
  {
    private IFileReader FileReader { get; }
    private int RowNumber { get; }

    public FileReaderItem(IFileReader fileReader, int rowNumber)
    {
      FileReader = fileReader;
      RowNumber = rowNumber;
    }

    public abstract bool IsValid();
    
    public string ValueOf(int column)
    {
      // Trimmed, and mapped to null when empty, so each typed getter below treats null as a
      // missing cell.
      string val = FileReader.WorkSheet.GetValueInner(RowNumber, column)?.ToString().Trim();
      return val.IsEmpty() ? null : val;
    }

    public DateTime? DateOf(int column)
    {
      // Uses the displayed Text, not the raw value, so the date is parsed from the string the cell
      // shows.
      string val = FileReader.WorkSheet.Cells[RowNumber, column]?.Text?.ToString().Trim();
      return val.IsEmpty() ? null : val.ToDateTime();
    }

    public bool BooleanOf(int column)
    {
      string val = ValueOf(column);
      // Only Y, 1 or true count as true; an empty cell gives false.
      return val != null && (val.IsSameAs("Y") || val.IsSameAs("1") || val.IsSameAs("true"));
    }

    public double? NullableDoubleOf(int column)
    {
      string val = ValueOf(column);
      return val == null ? null : (double?)val.ToDouble();
    }
    
    public double DoubleOf(int column)
    {
      string val = ValueOf(column);
      // An empty cell gives 0, the same as a stored zero; NullableDoubleOf keeps them apart.
      return val == null ? 0 : val.ToDouble();
    }

    public int IntegerOf(int column)
    {
      string val = ValueOf(column);
      return val == null ? 0 : val.ToInteger();
    }
  }

  public abstract class FileReader<T> : IFileReader where T : FileReaderItem
  {
    public abstract T CreateInstance(int rowNumber);

    public IO.FileInfo File { get; }
    protected List<string> Errors { get; } = new List<string>();
    
    public FileReader(IO.FileInfo file)
    {
      File = file;
      ExcelFile = new File(file);
      // The first sheet is fetched once, on the first read of WorkSheet.
      _Sheet1 = ApplicationExtensions.GetLazy(() => SheetGetter(1));
    }

    public FileReader(IO.FileInfo file, List<string> errors)
      : this(file)
    {
      // Messages then go into the caller's list instead of the default one.
      Errors = errors;
    }

    private File ExcelFile { get; }
    private System.Lazy<OfficeOpenXml.ExcelWorksheet> _Sheet1 { get; }
    public OfficeOpenXml.ExcelWorksheet WorkSheet { get { return _Sheet1.Value; } }


    private OfficeOpenXml.ExcelWorksheet SheetGetter(int index)
    {
      // Index 1 is the first sheet. With no sheets, 0 < 1 logs the error and yields null.
      if (ExcelFile.WorkSheets.Count < index)
      {
        Errors.Add($"Error opening worksheet #{index}. This file has {ExcelFile.WorkSheets.Count}.");
        return null;
      }
      return ExcelFile.WorkSheets[index];
    }

    public bool IsValid()
    {
      return Validate();
    }

    private bool Validate()
    {
      if (!File.Exists)
      {
        Errors.Add("Error receiving file upload. The File does not exist or is invalid.");
        return false;
      }

      if (File.Extension != ".xlsx")
      {
        Errors.Add("An invalid file was opened.  Only 'xlsx' files are allowed.");
        return false;
      }

      // SheetGetter has already logged why the sheet is missing.
      if (WorkSheet == null)
        return false;

      // Fewer than 2 rows means nothing past the heading row. For example, a used range of A1:C1
      // has 1 row and is rejected.
      if (WorkSheet.Dimension == null || WorkSheet.Dimension.Rows < 2)
      {
        Errors.Add("Did not find any rows in the file.");
        return false;
      }

      return true;
    }

    public void Process(Action<double> logger, Action<T> callback)
    {
      ConcurrentBag<int> rows = new ConcurrentBag<int>();
      // Needs a loaded sheet with a Dimension, so call IsValid first. With 10 rows this adds 2
      // through 10, nine rows.
      for (int i = 2; i < WorkSheet.Dimension.Rows + 1; i++)
        rows.Add(i);


      rows.Process(logger, rowNumber => callback(CreateInstance(rowNumber)));
    }

    public T[] Read()
    {
      if (!Validate())
        return new T[] { };

      List<T> fileItems = new List<T>();
      for (int i = 2; i < WorkSheet.Dimension.Rows + 1; i++)
      {
        T fileItem = CreateInstance(i);
        // Items that fail their own check are dropped without an error message.
        if (fileItem.IsValid())
          fileItems.Add(fileItem);
      }

      return fileItems.ToArray();
    }
  }
}
