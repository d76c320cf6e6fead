/*
 * Select field listing American states. A "Select State" placeholder with an empty value comes
 * first, then Provinces.American.Values sorted by Name, each added with its name as label and its
 * code as value. The shorter constructors default the question to "State" and the current value to
 * empty.
 */
using Newtonsoft.Json;

using System.Linq;

using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do.Fields
{
    public class StateField : SelectField
    {
        public StateField(string variable) : this(variable, "State", string.Empty)
        {
        }

        public StateField(string variable, string currentValue) : this(variable, "State", currentValue)
        {
        }

        public StateField(string variable, string question, string currentValue) : base(variable, question, currentValue)
        {
            this.AddOption("Select State", "");
            this.AddStates();
        }

        private void AddStates()
        {
            foreach (var item in Provinces.American.Values.OrderBy( i => i.Name ))
            {
                this.AddOption(item.Name, item.Code);
            }
        }
    }
}
