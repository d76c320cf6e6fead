/*
 * Imports redirects from an uploaded xlsx file. It checks that the file exists and has the right
 * extension, then takes the worksheet at index 1. It keeps the rows whose old and new URLs are
 * both present and different, then creates or updates one redirect per kept row. Only a missing
 * file, a wrong extension or an empty worksheet list produces an error message, and invalid rows
 * are skipped silently.
 */
using System.IO;
using Selmelio.OfficeOpenXml;
using Selmelio.Core;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;
using File = Selmelio.Module.Excel.File;

namespace Selmelio.Module.Pages3
{
	public class RedirectsImporter
	{
		public API API { get; }
		private iWebsite WEBSITE => API.WEBSITE;
		private string Url { get;  }

		public RedirectsImporter(API api, string url) {
			this.API = api;
			Url = url;
		}

		private bool FileGetter(out File file, out string errorMessage)
		{
			if (!WEBSITE.FILESYSTEM.fileExists(Url)) {
				errorMessage = "Error receiving upload. File does not exist";
				file = null;
				return false;
			}
			if (WEBSITE.FILESYSTEM.getFileExt(Url) != "xlsx") {
				errorMessage = "An invalid file was uploaded.  Only 'xlsx' files are allowed.";
				file = null;
				return false;
			}

			file = new File(new FileInfo(WEBSITE.FILESYSTEM.castLocalFile(Url)));
			errorMessage = null;
			return true;
		}

		private bool SheetGetter(File file, out ExcelWorksheet sheet, out string errorMessage)
		{
			if (file.WorkSheets.Count < 1) {
				errorMessage = $"This file only has {file.WorkSheets.Count}.";
				sheet = null;
				return false;
			}

			errorMessage = null;
			sheet = file.WorkSheets[1];
			return true;
		}

		public bool Import(out string errorMessage)
		{
			File file;
			if (!FileGetter(out file, out errorMessage)) {
				return false;
			}

			ExcelWorksheet sheet;
			if (!SheetGetter(file, out sheet, out errorMessage)) {
				return false;
			}

			var rows = new System.Collections.Generic.List<Row>();
			// Rows run from 1 through Dimension.Rows inclusive, so a sheet with 10 used rows is
			// read as rows 1 to 10. All rows are validated before any redirect is written.
			for (int r = 1; r < sheet.Dimension.Rows + 1; r++) {
				var row = new Row(sheet, r);
				if (row.IsValid()) {
					rows.Add(row);
				}
			}

			foreach (var row in rows) {
				Import(row);
			}

			return true;
		}

		private void Import(Row row)
		{
			API.Redirects.CreateOrUpdate(row.ToModel());
		}

		public class Row
		{
			private ExcelWorksheet Sheet { get; }
			private int RowNumber { get; }

			public Row(ExcelWorksheet sheet, int rowNumber)
			{
				this.Sheet = sheet;
				this.RowNumber = rowNumber;
			}

			public string Label => ValueOf(Headers.Label);
			/// <summary>
			/// Both URLs get a trailing slash before they are compared, so "/a" and "/a/" count as
			/// equal and such a row is rejected.
			/// </summary>
			public string OldUrl => ValueOf(Headers.OldUrl)?.EnsureTrailingSlash();
			public string NewUrl => ValueOf(Headers.NewUrl)?.EnsureTrailingSlash();

			private string ValueOf(int column)
			{
				var str = Sheet.Cells[RowNumber, column]?.Value?.ToString()?.Trim();
				// Missing cells and cells that trim to empty become null.
				return (str.IsEmpty() ? null : str);
			}

			public bool IsValid()
			{
				return (!OldUrl.IsEmpty() &&
					!NewUrl.IsEmpty() &&
					OldUrl != NewUrl);
			}

			public Redirect.Model ToModel()
			{
				// Only the source and target are set. The status code and enabled flag are left
				// unset.
				return new Redirect.Model {
					From = OldUrl,
					To = NewUrl
				};
			}
		}

		public static class Headers
		{
			public const string HelperText = "LABEL | OLDURL | NEWURL";
			public const int Label = 1;
			public const int OldUrl = 2;
			public const int NewUrl = 3;
		}
	}
}
