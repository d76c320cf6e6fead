/*
 * Select field listing provinces and states. A "Select Province/State" option with an empty value
 * comes first, then one option per entry of Provinces.Ordered, with the name as label and the code
 * as value. The shorter constructors default the question to "Province/State" and the current
 * value to empty.
 */
using Newtonsoft.Json;


using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do.Fields
{
    public class ProvinceField : SelectField
    {
        public ProvinceField(string variable) : this(variable, "Province/State", string.Empty)
        {
        }

        public ProvinceField(string variable, string currentValue) : this(variable, "Province/State", currentValue)
        {
        }

        public ProvinceField(string variable, string question, string currentValue) : base(variable, question, currentValue)
        {
            this.AddOption("Select Province/State", "");
            this.AddProvinces();
        }

        private void AddProvinces()
        {
            foreach (var item in Provinces.Ordered)
            {
                this.AddOption(item.Name, item.Code);
            }
        }
    }
}
