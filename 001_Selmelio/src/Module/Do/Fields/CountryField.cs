/*
 * Select field listing countries. A "Select Country" option with an empty value comes first, then
 * one option per entry of Countries.Ordered, with the name as label and the code as value. The
 * shorter constructors default the question to "Country" and the current value to empty.
 */
using Newtonsoft.Json;


using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do.Fields
{
    public class CountryField : SelectField
    {
        public CountryField(string variable) : this(variable, "Country", string.Empty)
        {
        }

        public CountryField(string variable, string currentValue) : this(variable, "Country", currentValue)
        {
        }

        public CountryField(string variable, string question, string currentValue) : base(variable, question, currentValue)
        {
            this.AddOption("Select Country", "");
            this.AddCountries();
        }

        private void AddCountries()
        {
            foreach (var item in Countries.Ordered)
            {
                this.AddOption(item.Name, item.Code);
            }
        }
    }
}
