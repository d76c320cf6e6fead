/*
 * Holds the colour values and extra named variables that a CSS writer puts at the start of its
 * Sass input. ToSass emits fixed Sass variables for the four colours, then the valid extra
 * variables sorted by Listorder, then appends the same values as CSS custom properties from
 * ToCssVariables. One string therefore carries both the Sass variables and the :root block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selmelio.Core;

namespace Selmelio.Module.Pages3
{
    public class CssWriterProfile
    {
        /// <summary>
        /// Lists the same four names and values that the colour properties start with.
        /// </summary>
        public static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>()
                                                                         {
                                                                             { "primary-colour", "#565656" },
                                                                             { "accent-colour", "yellow" },
                                                                             { "accent-colour-offset", "#000" },
                                                                             { "border-colour", "#e1e1e1" }
                                                                         };

        public string AccentColor { get; set; } = "yellow";

        public string AccentColorOffset { get; set; } = "#000";

        public string BorderColor { get; set; } = "#e1e1e1";

        public string PrimaryFontColor { get; set; } = "#565656";

        /// <summary>
        /// Keyed by item.Name in one overload and by the raw name in the other two; a later add
        /// with the same key replaces the earlier entry.
        /// </summary>
        private Dictionary<string, Variable> Variables { get; } = new Dictionary<string, Variable>();

        public void AddVariable(Variable item)
        {
            // Invalid items are dropped here, while the string overloads store without checking
            // and rely on the filter applied at output time.
            if (!item.IsValid())
            {
                return;
            }

            Variables[item.Name] = item;
        }

        public void AddVariable(string name, string value)
        {
            // Name is stripped of leading "--" or "$" and spaces, and CssName and SassName use the
            // same stripped name; the dictionary key is the raw name.
            var cleanName = name.StripStarting("--").StripStarting("$").Strip(" ");
            Variables[name] = new Variable()
                                  {
                                      Name = cleanName,
                                      CssName = "--" + cleanName,
                                      SassName = "$" + cleanName,
                                      Value = value
                                  };
        }

        public void AddVariable(string name, string value, int listorder)
        {
            // For example "--gap" gives Name "gap", CssName "--gap" and SassName "$gap".
            var cleanName = name.StripStarting("--").StripStarting("$").Strip(" ");
            Variables[name] = new Variable()
                                  {
                                      Name = cleanName,
                                      CssName = "--" + cleanName,
                                      SassName = "$" + cleanName,
                                      Value = value,
                                      Listorder = listorder
                                  };
        }

        public string ToSass()
        {
            // The primary colour is written under both spellings, colour and color.
            var content = new StringBuilder()
                             .AppendLine("$primary-colour: " + PrimaryFontColor + ";")
                             .AppendLine("$primary-color: " + PrimaryFontColor + ";")
                             .AppendLine("$accent-colour: " + AccentColor + ";")
                             .AppendLine("$accent-colour-offset: " + AccentColorOffset + ";")
                             .AppendLine("$border-colour: " + BorderColor + ";");

            // Invalid entries are skipped and the rest sorted ascending by Listorder, so an entry
            // set to 10 comes before one left at the default 100.
            foreach (var variable in Variables.Values
                                              .Where(v=> v.IsValid())
                                              .OrderBy(v=>v.Listorder)
                                              .ToArray())
                                              {
                                                  content.AppendLine(variable.ToSass());
                                              } 

            // The result ends with a :root block, so callers get Sass variables and custom
            // properties together.
            return content.ToString() + ToCssVariables();
        }

        public string ToCssVariables()
        {
            // The opening brace gets no newline; each declaration line ends with one.
            var content = new StringBuilder(":root{")
                             .AppendLine("--primary-colour:" + PrimaryFontColor + ";")
                             .AppendLine("--primary-color:" + PrimaryFontColor + ";")
                             .AppendLine("--accent-colour:" + AccentColor + ";")
                             .AppendLine("--accent-colour-offset:" + AccentColorOffset + ";")
                             .AppendLine("--border-colour:" + BorderColor + ";");

            foreach (var variable in Variables.Values
                                              .Where(v=> v.IsValid())
                                              .OrderBy(v=>v.Listorder)
                                              .ToArray())
                                              {
                                                  content.AppendLine(variable.ToCss());
                                              } 

            content.Append("}");

            return content.ToString();
        }

        public class Variable
        {
            public string Name { get; set; }
            public string CssName { get; set; }
            public string SassName { get; set; }
            public string Value { get; set; }

            /// <summary>
            /// Entries added without an explicit order all share 100.
            /// </summary>
            public int Listorder { get; set; } = 100;

            /// <summary>
            /// An empty name, a name containing a space, or an empty value makes the variable
            /// invalid, and ToSass and ToCssVariables then skip it.
            /// </summary>
            public bool IsValid()
            {
                return !Name.IsEmpty() && !Name.Contains(" ") && !Value.IsEmpty();
            }
            
            public string ToSass()
            {
                return SassName + ":" + Value + ";";    
            }
            
            public string ToCss()
            {
                return CssName + ":" + Value + ";";    
            }
        }
    }
}
