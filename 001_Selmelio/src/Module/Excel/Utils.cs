/*
 * Converts between spreadsheet column letters and one-based column numbers. It uses two lookup
 * tables built in the constructor for A through ZZ, and NextLetter chains both lookups to step one
 * column right.
 */
using System;
using System.Collections.Generic;

using Selmelio.Core;

namespace Selmelio.Module.Excel
{
  public class Utils
  {
    private EXCEL API;

    private Dictionary<string, int> LETTERS;
    private Dictionary<int, string> NUMBERS;

    public Utils(EXCEL fAPI)
    {
      API = fAPI;
      Initialize();
    }

    private void Initialize()
    {
      // Numbers
      LETTERS = new Dictionary<string, int>();
      NUMBERS = new Dictionary<int, string>();

      int i = 1;
      // The list order sets the numbers: A is 1, Z is 26, AA is 27, ZZ is 702.
      foreach (string value in LettersArray())
      {
        LETTERS[value] = i;
        NUMBERS[i] = value;
        i++;
      }
    }

    private string[] LettersArray()
    {
      string list = string.Empty;
      string[] ALPHABET = "A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z".Split(',');
      // 1. single digits (26)
      foreach (string i in ALPHABET)
        list = Selmelio.Core.StringExtensions.AddToList(list, i);
      // 2. aa, ab, ac (676 more = 702)
      foreach (string i in ALPHABET)
        foreach (string a in ALPHABET)
          list = Selmelio.Core.StringExtensions.AddToList(list, i + a);

      return list.Split(',');
    }


    public string NextLetter(string letter)
    {
      int num = LetterToNumber(letter);
      num++; //move to the next
      // Z gives AA (26 to 27). ZZ has no entry after it, since 703 is not in the table.
      return NumberToLetter(num);
    }

    public int LetterToNumber(string fLetter)
    {
      // Input is upper-cased first, so b gives 2. Letters beyond ZZ, such as AAA, have no entry.
      return LETTERS[fLetter.ToUpperInvariant()];
    }

    public string NumberToLetter(int fNumber)
    {
      return NUMBERS[fNumber];
    }

  }

}
