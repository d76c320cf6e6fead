/*
 * Declares field types for datastore items, each registered under a type key and display label
 * through the FieldType attribute. Most classes only pass their item and field to a base class
 * (DatastoreItemField, Html, Number or NumberRangeWithIncrement) and add no behavior of their own.
 * Three classes add behavior. HtmlFullPage builds its own TinyMCE configuration and offers a
 * helper that creates field models of its type. Money and Slug rewrite the requested value into
 * FinalValue before handing the request to the base Update.
 */
using System;
using System.Collections.Generic;

using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Module.TinyMce;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("email", "Email Address Input Field")]
    public class Email : DatastoreItemField
    {
        public Email(DatastoreItem item, DatastoreField field) : base(item, field) { }
    }

    [FieldType("html-full", "HTML Field (with everything)")]
    public class HtmlFull : Html
    {
        public HtmlFull(DatastoreItem item, DatastoreField field) : base(item, field) { }
    }

    [FieldType("html-fullpage", "HTML Field (full page)")]
    public class HtmlFullPage : Html
    {
        /// <summary>
        /// Repeats the key given in the attribute above, and ToModel puts it on new models, so
        /// changing one without the other leaves them disagreeing.
        /// </summary>
        private const string _TYPE = "html-fullpage";

        public HtmlFullPage(DatastoreItem item, DatastoreField field) : base(item, field) { }

        /// <summary>
        /// Builds a new configuration instead of starting from the base method's result, so none of
        /// the options from Html are carried over. Validation is disabled and only the fullpage
        /// plugin is added on top.
        /// </summary>
        public override Selmelio.Module.TinyMce.Configuration TinyMceOptionsGetter()
        {
            var options = new Selmelio.Module.TinyMce.Configuration().DisableValidation();

            options.Plugins.Add(new List<string>() {
                "fullpage"
            });

            return options;
        }

        /// <summary>
        /// Creates a field definition already typed as html-fullpage. The description is left null
        /// when the caller omits it.
        /// </summary>
        public static DatastoreField.Model ToModel(string name, string label, string description = null)
        {
            return new DatastoreField.Model()
            {
                Name        = name,
                Label       = label,
                Type        = _TYPE,
                Description = description
            };
        }
    }

    [FieldType("html-source", "HTML Field (source view)")]
    public class HtmlSource : Html
    {
        public HtmlSource(DatastoreItem item, DatastoreField field) : base(item, field) { }
    }

    [FieldType("html-with-upload", "HTML Field (with uploading)")]
    public class HtmlWithUpload : Html
    {
        public HtmlWithUpload(DatastoreItem item, DatastoreField field) : base(item, field) { }
    }

    [FieldType("html-with-upload-extra", "HTML Field with Extra (with uploading)")]
    public class HtmlWithUploadExtra : Html
    {
        public HtmlWithUploadExtra(DatastoreItem item, DatastoreField field) : base(item, field) { }
    }

    [FieldType("label", "Label Only (no input)")]
    public class Label : DatastoreItemField
    {
        public Label(DatastoreItem item, DatastoreField field) : base(item, field) { }
    }

    [FieldType("listorder", "Number Selector: List Order")]
    public class ListOrder : Number
    {
        public ListOrder(DatastoreItem item, DatastoreField field) : base(item, field) { }
    }

    [FieldType("money", "Money")]
    public class Money : DatastoreItemField
    {
        public Money(DatastoreItem item, DatastoreField field) : base(item, field) { }

        public override bool Update(DatastoreItemUpdateRequest request, out string errorMessage)
        {
            // The requested value is turned into a string, and dollar signs, commas and spaces are
            // stripped from it. The result goes into FinalValue before base.Update runs, so the
            // base sees the cleaned text rather than the raw input. No numeric parsing happens
            // here.
            request.FinalValue = Converters.ToString((object)request.RequestedValue).Strip("$").Strip(",").Strip(" ");
            return base.Update(request, out errorMessage);
        }
    }

    [FieldType("number-range", "Number Selector: min - max")]
    public class NumberRange : NumberRangeWithIncrement
    {
        public NumberRange(DatastoreItem item, DatastoreField field) : base(item, field) { }
    }

    [FieldType("number-selector", "Number Selector")]
    public class NumberSelector : NumberRangeWithIncrement
    {
        public NumberSelector(DatastoreItem item, DatastoreField field) : base(item, field) { }
    }

    [FieldType("phonenumber", "Phone Number")]
    public class PhoneNumber : DatastoreItemField
    {
        public PhoneNumber(DatastoreItem item, DatastoreField field) : base(item, field) { }
    }

    [FieldType("slug", "Page Slug Entry")]
    public class Slug : DatastoreItemField
    {
        public Slug(DatastoreItem item, DatastoreField field) : base(item, field) { }

        public override bool Update(DatastoreItemUpdateRequest request, out string errorMessage)
        {
            // As with Money, FinalValue is replaced with the slug form of the raw input before
            // base.Update runs.
            request.FinalValue = request.RequestedValue.ToSlug();
            return base.Update(request, out errorMessage);
        }
    }
}
