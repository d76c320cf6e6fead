/*
 * Entry point that hands a DICT to a Writer and saves it to a path, and reads a workbook path back
 * into a DICT with row 1 taken as headings.
 */
using Selmelio.Core;

namespace Selmelio.Module.Excel
{
  public class EXCEL
  {
    public iContext CONTEXT;
    public Utils UTILS;

    public EXCEL(iContext fContext)
    {
      CONTEXT = fContext;
      UTILS = new Utils(this);
    }

    public void Save(string fURL, DICT fDict)
    {
      Writer wc = new Writer(this);
      wc.Read(fDict);
      wc.Save(fURL);
    }

    public DICT Read(string fURL)
    {
      Reader rc = new Reader(this,fURL,true);
      return rc.ToDICT();
    }
  }
}
