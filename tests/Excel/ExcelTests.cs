/*
 * Tests the Excel module in two parts. First, a typed collection is written to .xlsx with a header
 * row, then one row per item and one column per exported property. It is read back through a
 * reader subclass that treats a row as valid only when column 2 holds a value. The reader's errors
 * are also checked for a wrong extension, a missing file and a sheet with only a header. Second, a
 * grid of row dictionaries is saved to a site path through a console context rooted at a temporary
 * folder, read back, and used to check the column-letter helpers.
 */
using System.Collections.Concurrent;
using Selmelio.Context;
using Selmelio.Core;
using Selmelio.Module.Excel;
using ExcelFile = Selmelio.Module.Excel.File;

namespace Tests.Excel;

/// <summary>
/// The spreadsheet helpers of the Excel module: a collection written to .xlsx and read back by a
/// typed reader, and the older grid API on a site's files.
/// </summary>
public class ExcelTests : IDisposable
{
    /// <summary>
    /// A new temporary folder for each test instance. Dispose deletes it together with everything
    /// written to it.
    /// </summary>
    private readonly string Folder = Directory.CreateTempSubdirectory("excel-").FullName;

    public class Press
    {
        public string Location { get; set; }
        public DateTime Serviced { get; set; }
        public bool IsEnabled { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
        public double Speed { get; set; }
        public int? Shift { get; set; }
        [NotExportable] public string Secret { get; set; }
    }

    private class PressRow(IFileReader reader, int row) : FileReaderItem(reader, row)
    {
        /// <summary>
        /// Read drops rows whose Name column is empty, which is why press 42 is missing from rows.
        /// </summary>
        public override bool IsValid() => ValueOf(2) != null;
    }

    private class PressReader(FileInfo file, List<string> errors) : FileReader<PressRow>(file, errors)
    {
        /// <summary>
        /// The reader calls this for each data row number to build its typed row.
        /// </summary>
        public override PressRow CreateInstance(int rowNumber) => new(this, rowNumber);
    }

    [Fact]
    public void A_collection_exported_to_a_spreadsheet_is_read_back_row_by_row()
    {
        var serviced = new DateTime(2026, 3, 4, 5, 6, 0);
        var presses = new[]
        {
            new Press { Id = 41, Name = "Stamping", IsEnabled = true, Location = "Hall A", Speed = 12.5, Serviced = serviced, Shift = 2, Secret = "s1" },
            new Press { Id = 42, Name = null, Location = "Hall B" },
            new Press { Id = 43, Name = "Bending", IsEnabled = false, Location = "Hall C", Speed = 7, Serviced = serviced },
        };
        var path = new FileInfo(Path.Combine(Folder, "presses.xlsx"));
        var file = new ExcelFile();
        file.AddWorksheet("presses", presses);
        var saved = file.SaveTo(path);

        var errors = new List<string>();
        var reader = new PressReader(new FileInfo(path.FullName), errors);
        var rows = reader.Read();
        var progress = new ConcurrentBag<double>();
        var processed = new ConcurrentBag<int>();
        // Process reports progress through the first callback and passes every row, valid or not,
        // to the second. Concurrent bags allow calls from more than one thread, and Order()
        // restores a fixed order before comparing.
        reader.Process(progress.Add, r => processed.Add(r.IntegerOf(1)));

        Assert.True(saved);
        // The header order is Id, Name, IsEnabled, Location, Serviced, Speed. Shift and Secret,
        // which is marked NotExportable, get no column, so column 7 is empty.
        Assert.Equal(new[] { "Id", "Name", "IsEnabled", "Location", "Serviced", "Speed" }, Enumerable.Range(1, 6).Select(c => (string)reader.WorkSheet.Cells[1, c].Value));
        Assert.Null(reader.WorkSheet.Cells[1, 7].Value);
        // The DateTime column gets a month-first date and time number format.
        Assert.Equal("MM/dd/yyyy HH:mm", reader.WorkSheet.Column(5).Style.Numberformat.Format);
        Assert.Equal(new[] { 41, 43 }, rows.Select(r => r.IntegerOf(1)));
        Assert.Equal(("Stamping", true, 12.5, serviced), (rows[0].ValueOf(2), rows[0].BooleanOf(3), rows[0].DoubleOf(6), rows[0].DateOf(5)));
        // For the second valid row (press 43), an empty cell reads as 0 through DoubleOf and as
        // null through NullableDoubleOf, and IsEnabled reads false.
        Assert.Equal((false, 0d, (double?)null), (rows[1].BooleanOf(3), rows[1].DoubleOf(7), rows[1].NullableDoubleOf(7)));
        Assert.Equal(new[] { 41, 42, 43 }, processed.Order());
        Assert.NotEmpty(progress);
        Assert.Empty(errors);

        var text = new FileInfo(Path.Combine(Folder, "presses.txt"));
        System.IO.File.WriteAllText(text.FullName, "Id,Name\n41,Stamping\n");
        var notXlsx = new PressReader(text, errors);
        var headerOnly = new ExcelFile();
        headerOnly.AddWorksheet("none", new Press[0]);
        headerOnly.SaveTo(new FileInfo(Path.Combine(Folder, "none.xlsx")));
        // A file that is not .xlsx reads as no rows and adds the first message. The errors list is
        // shared, so the three messages appear in call order.
        Assert.Empty(notXlsx.Read());
        // A missing file makes IsValid false with the second message, and a workbook with only a
        // header row gives the third.
        Assert.False(new PressReader(new FileInfo(Path.Combine(Folder, "missing.xlsx")), errors).IsValid());
        Assert.False(new PressReader(new FileInfo(Path.Combine(Folder, "none.xlsx")), errors).IsValid());
        Assert.Equal(new[]
        {
            "An invalid file was opened.  Only 'xlsx' files are allowed.",
            "Error receiving file upload. The File does not exist or is invalid.",
            "Did not find any rows in the file."
        }, errors);
    }

    [Fact]
    public void The_grid_api_saves_and_reads_a_site_file_and_names_columns_by_letter()
    {
        // The context is rooted at Folder, so the site path /grid.xlsx lands directly in it.
        var excel = new EXCEL(new ConsoleContext(Folder));
        var grid = new DICT();
        grid[1] = new DICT { ["Press"] = "41", ["Counter"] = 100 };
        grid[2] = new DICT { ["Press"] = "42", ["Counter"] = 250, ["Note"] = "night shift" };

        excel.Save("/grid.xlsx", grid);
        var read = excel.Read("/grid.xlsx");

        Assert.True(System.IO.File.Exists(Path.Combine(Folder, "grid.xlsx")));
        Assert.Equal(new[] { "1", "2" }, read.K());
        // Column names come back in lower case and Counter comes back as a double. The first row
        // had no Note, so its note cell reads as an empty string.
        Assert.Equal(("41", 100d, ""), ((string)read[1]["press"], (double)read[1]["counter"], (string)read[1]["note"]));
        Assert.Equal(("42", 250d, "night shift"), ((string)read[2]["press"], (double)read[2]["counter"], (string)read[2]["note"]));
        // Letters count in base 26 with no zero digit: AA = 26 + 1 = 27 and ZZ = 26 × 26 + 26 =
        // 702. Lower case reads the same as upper case.
        Assert.Equal(new[] { 1, 26, 27, 702 }, new[] { "A", "Z", "aa", "ZZ" }.Select(excel.UTILS.LetterToNumber));
        Assert.Equal(new[] { "A", "Z", "AA", "ZZ" }, new[] { 1, 26, 27, 702 }.Select(excel.UTILS.NumberToLetter));
        Assert.Equal("AA", excel.UTILS.NextLetter("Z"));
        // NextLetter of ZZ throws KeyNotFoundException instead of giving a three-letter name.
        Assert.Throws<KeyNotFoundException>(() => excel.UTILS.NextLetter("ZZ"));
    }

    public void Dispose() => Directory.Delete(Folder, true);
}
