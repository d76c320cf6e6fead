/*
 * Wraps one worksheet range. Reading Value gives the cell's displayed text, while writing it sets
 * the raw value. The comment setter attaches or updates a note, then locks the note but leaves the
 * cell editable.
 */
using Selmelio.OfficeOpenXml;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Excel
{
  public class CellInfo
  {
    private iWebsite WEBSITE { get; }
    public ExcelRange Cell { get; }

    public CellInfo(iWebsite website, ExcelRange cell)
    {
      WEBSITE = website;
      Cell = cell;
    }

    public object Value
    {
      get { return Cell.Text; }
      set { Cell.Value = value; }
    }

    public string Comment
    {
      get
      {
        return Cell.Comment == null ? string.Empty : Cell.Comment.Text;
      }
      set
      {
        if (Cell.Comment == null)
          Cell.AddComment(value, string.Empty);
        else
          Cell.Comment.Text = value;
        // Under sheet protection, users can then edit the value but not the note.
        Cell.Style.Locked = false;
        Cell.Comment.Locked = true;
        Cell.Comment.LockText = true;
      }
    }
  }
}
