/*
 * Adds typed fields to an Input form and renders those fields as HTML. The AddField overloads
 * reduce to the Input overload that takes a value, an item list, a name getter and a value getter,
 * so every option shows a name and posts the item id as text. Other helpers append province,
 * country, rich-text, upload and autocomplete fields, or map a datastore field's type string to an
 * input field type. For rendering, ToHtml walks the fields, wraps each one's element in a
 * FieldContainer and joins the markup.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using Selmelio.Sitepages.CMS;
using Selmelio.Module.Search;
using Selmelio.Module.Do.Fields;
using Selmelio.Module.TinyMce;
using Selmelio.Module.SolriVan;

namespace Selmelio.Module.Do {
    public static class InputExtensions {
        /// <summary>
        /// The master list is sorted by name before the first 1000 items are taken, so larger lists
        /// are cut off alphabetically. Options show the name and post the id as text.
        /// </summary>
        public static SelectField AddField<T>(this Input input, string question, string variable, int currentValue, Func<OfItems<T>> masterGetter) where T : OfItem {
            return input.AddField(question, variable, currentValue, masterGetter().All.Values.OrderBy(i => i.Name).Take(1000), i => i.Name, i => i.Id.ToString());
        }

        public static SelectField AddField<TParent, T, TModel>(this Input input, string question, string variable, int currentValue, Func<OfItemsCategory<TParent, T, TModel>> masterGetter) where TParent : OfItem where T : OfItem where TModel : OfItemModel<T> {
            // Same as the master-list overload above, but the category collection's All is
            // enumerated directly rather than through its Values, then sorted by name and cut to
            // the first 1000.
            return input.AddField(question, variable, currentValue, masterGetter().All.OrderBy(i => i.Name).Take(1000), i => i.Name, i => i.Id.ToString());
        }

        /// <summary>
        /// Turns the int value into text and posts each item's id, leaving only the option label to
        /// the caller.
        /// </summary>
        public static SelectField AddField<T>(this Input input, string question, string variable, int value, IOrderedEnumerable<T> items, Func<T, string> nameGetter) where T : class, iItem {
            return input.AddField(question, variable, value.ToString(), items, nameGetter, i => i.Id.ToString());
        }

        public static SelectField AddField<T>(this Input input, string question, string variable, string value, IOrderedEnumerable<T> items, Func<T, string> nameGetter) where T : class, iItem {
            return input.AddField(question, variable, value, items, nameGetter, i => i.Id.ToString());
        }

        /// <summary>
        /// Label defaults to the item's Name; chains through the string-value overload.
        /// </summary>
        public static SelectField AddField<T>(this Input input, string question, string variable, int value, IOrderedEnumerable<T> items) where T : class, iItem {
            return AddField(input, question, variable, value.ToString(), items, i => i.Name);
        }

        public static SelectField AddField<T>(this Input input, string question, string variable, string value, IOrderedEnumerable<T> items) where T : class, iItem {
            return AddField(input, question, variable, value, items, i => i.Name);
        }

        /// <summary>
        /// Unsorted input is ordered by Name here so that it can reach the IOrderedEnumerable
        /// overloads; an already ordered list passed as IEnumerable is re-sorted by name.
        /// </summary>
        public static SelectField AddField<T>(this Input input, string question, string variable, string value, IEnumerable<T> items) where T : class, iItem {
            return AddField(input, question, variable, value, items.OrderBy(t => t.Name));
        }

        /// <summary>
        /// Starts the province field with an empty value, not null.
        /// </summary>
        public static Fields.ProvinceField AddProvinceField(this Input input, string variable) {
            return AddProvinceField(input, variable, string.Empty);
        }


        public static Fields.CountryField AddCountryField(this Input input, string variable) {
            return AddCountryField(input, variable, string.Empty);
        }

        /// <summary>
        /// The field is appended to the end of input.Fields, so fields render in the order they are
        /// added.
        /// </summary>
        public static Fields.ProvinceField AddProvinceField(this Input input, string variable, string currentValue) {
            var field = new Fields.ProvinceField(variable, currentValue);
            input.Fields.Add(field);
            return field;
        }

        public static Fields.CountryField AddCountryField(this Input input, string variable, string currentValue) {
            var field = new Fields.CountryField(variable, currentValue);
            input.Fields.Add(field);
            return field;
        }

        /// <summary>
        /// Maps the datastore type string to a field type with an exact, case-sensitive match. For
        /// example "toggle" becomes Boolean, while any other string, including "Date" or null,
        /// stays Text. An "id" field becomes a Select, but no options are added here.
        /// </summary>
        public static InputField Add(this Input input, DatastoreField datastoreField) {
            var fieldType = InputFieldTypes.Text;
            switch (datastoreField.Type) {
                case "date":
                    fieldType = InputFieldTypes.Date;
                    break;
                case "datetime":
                    fieldType = InputFieldTypes.DateTime;
                    break;
                case "id":
                    fieldType = InputFieldTypes.Select;
                    break;
                case "toggle":
                    fieldType = InputFieldTypes.Boolean;
                    break;
            }

            return input.AddField(datastoreField.Label, fieldType, datastoreField.Name);
        }

        public static void AddAddressFields(this Input input) {
            OfItemContactInfo.AddAddressFieldsTo(input);
        }

        public static void AddAddressFields(this Input input, OfItemContactInfo contactInfo) {
            contactInfo.AddAddressFields(input);
        }

        /// <summary>
        /// The option list always starts with "None" posting "0", followed by each entry of
        /// TimeUnits.All in its order, posting the unit's Value cast to int as text.
        /// </summary>
        public static InputField AddTimeUnits(this Input input, string question, string variable, string currentValue) {
            var inputField = input.AddField(question, InputFieldTypes.Select, variable, currentValue);
            inputField.AddOption("None", "0");
            foreach (var timeUnit in TimeUnits.All) {
                inputField.AddOption(timeUnit.Name, ((int)timeUnit.Value).ToString());
            }

            return inputField;
        }


        public static TinyMceField AddHtmlField(this Input input, string question, string variable, string currentValue = null) {
            // Null becomes an empty string so the editor's Value is never null.
            if (currentValue == null)
                currentValue = string.Empty;


            var tinyMceField = new TinyMceField(question, variable)
            {
                Value = currentValue
            };

            input.Fields.Add(tinyMceField);

            return tinyMceField;
        }

        /// <summary>
        /// Joins each field's HTML in list order with no separator. It iterates over a copied
        /// array, so a change to input.Fields during rendering cannot break the enumeration.
        /// </summary>
        public static string ToHtml(this Input input, iWebsite website) {
            var sb = new StringBuilder();
            foreach (var field in input.Fields.ToArray()) {
                sb.Append(field.ToHtml(website));
            }

            return sb.ToString();
        }

        public static AutoCompleteField AddAutoComplete<T>(this Input input, string question, string variable) where T : AutoCompleteProvider<WebsiteRequest> {
            var inputField = AutoCompleteField.New<T>(question, variable);
            input.Fields.Add(inputField);

            return inputField;
        }
        public static AutoCompleteField AddArgyleFoxAutoComplete<T>(this Input input, string question, string variable) where T : AutoCompleteProvider<ArgyleFoxRequest> {
            var inputField = AutoCompleteField.New<T>(question, variable);
            // Creates the field list when it is missing, so this works on an Input whose Fields is
            // null.
            input.Fields ??= new List<InputField>();
            input.Fields.Add(inputField);

            return inputField;
        }

        /// <summary>
        /// Adds the same field as AddArgyleFoxAutoComplete but returns the Input rather than the
        /// field, which allows calls to be chained.
        /// </summary>
        public static Input WithArgyleFoxAutoComplete<T>(this Input input, string question, string variable) where T : AutoCompleteProvider<ArgyleFoxRequest> {
            var inputField = AutoCompleteField.New<T>(question, variable);
            input.Fields ??= new List<InputField>();
            input.Fields.Add(inputField);

            return input;
        }

        /// <summary>
        /// Upload field whose CloseAfterUpload is switched off.
        /// </summary>
        public static UploadField AddUploadField(this Input input, string question, string variable) {
            var inputField = new UploadField
            {
                Question = question,
                Variable = variable,
                CloseAfterUpload = false
            };
            input.Fields.Add(inputField);

            return inputField;
        }
        /// <summary>
        /// Besides adding the field, this turns the form's submit button off, so the form is not
        /// submitted through that button while the upload field is present.
        /// </summary>
        public static UploadField AddUploadField(this Input input, string question, string variable, string action) {
            var inputField = new UploadField(action)
            {
                Question = question,
                Variable = variable
            };
            input.Fields.Add(inputField);
            input.IsSubmitButtonDisabled = true;
            return inputField;
        }

        public static string ToHtml(this InputField inputField, iWebsite website) {
            return inputField.ToFieldContainer(website).ToHtml();
        }

        /// <summary>
        /// When the field type has no element mapping (ToElement returns null), the result is an
        /// empty container, so rendering still produces a container rather than failing.
        /// </summary>
        public static Selmelio.Sitepages.CMS.HtmlElements.FieldContainer ToFieldContainer(this InputField inputField, iWebsite website) {
            var fieldElement = inputField.ToElement();
            if (fieldElement == null) {
                return new Selmelio.Sitepages.CMS.HtmlElements.FieldContainer();

            }
            return new Selmelio.Sitepages.CMS.HtmlElements.FieldContainer(fieldElement);
        }

        /// <summary>
        /// Every select-like type, including Date, DateTime, the time intervals, Country and
        /// Province, renders as a Select element. Text and Number build an Input element from the
        /// field itself, and TextArea a TextArea. Any other type, for example TinyMCE or Boolean,
        /// yields null.
        /// </summary>
        public static Selmelio.Sitepages.CMS.HtmlElements.iHtmlElement ToElement(this InputField inputField) {
            Selmelio.Sitepages.CMS.HtmlElements.iHtmlElement element = null;
            switch(inputField.Type) {
                case InputFieldTypes.Select:
                case InputFieldTypes.Date:
                case InputFieldTypes.DateTime:
                case InputFieldTypes.SelectTimeInterval:
                case InputFieldTypes.SelectTimeInterval30Minutes:
                case InputFieldTypes.SelectTimeInterval60Minutes:
                case InputFieldTypes.Country:
                case InputFieldTypes.Province:
                    return new Selmelio.Sitepages.CMS.HtmlElements.Select();
                case InputFieldTypes.Text:
                case InputFieldTypes.Number:
                    return new Selmelio.Sitepages.CMS.HtmlElements.Input(inputField);
                case InputFieldTypes.TextArea:
                    return new Selmelio.Sitepages.CMS.HtmlElements.TextArea();
                default:
                    return element;
            }
        }
    }
}
