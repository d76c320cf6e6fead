/*
 * Binds one datastore field to one datastore item for editing. Reads and writes go through the
 * item's Data store, or through its CustomData store when the field is marked as custom data.
 * Draft mode sends saves to a separate draft slot instead. Label, helper text, type and HTML
 * settings fall back to the field definition unless they are overridden per item. Options and the
 * combo are built lazily, and AddOptions fills the options once, on the first ToSerializable call.
 * Update clears the last error, calls SetValue and reports whatever error the base save recorded.
 */
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Html;
using System;
using System.Collections.Generic;
using System.Reflection;
using Selmelio.Module.Do;
using Newtonsoft.Json;
using System.Linq;
using Selmelio.Core;

namespace Selmelio.Module.SolriVan
{
    public abstract class DatastoreItemField : iDatastoreItemField
    {
        public DatastoreItemField(DatastoreItem datastoreItem, DatastoreField datastoreField)
        {
            this.Item = datastoreItem;
            this.Field = datastoreField;
            // Cached defers creating the options list and the combo until first read; each is
            // built around this field.
            this._Options = new Cached<DatastoreItemFieldOptions>(() => { return new DatastoreItemFieldOptions(this); });
            this._Combo = new Cached<DatastoreItemFieldCombo>(() => { return new DatastoreItemFieldCombo(this); });
            _Logger = ApplicationExtensions.GetLazy(() => WEBSITE.SERVICE.GetLogger(this));
        }
        public string ValueLabel { get; set; } = string.Empty;


        public DatastoreItem Item { get; }
        public DatastoreField Field { get; }
        public iWebsite WEBSITE => this.Field.WEBSITE;
        public Datastore Datastore => this.Item.Datastore;
        public string Name => this.Field.Name;
        public int Id => this.Item.Id;


        public bool IsLinkedItem { get; set; }
        public DatastoreItem LinkedItem => this.LinkedItemGetter();
        public virtual DatastoreItem LinkedItemGetter() { return null; }
        Cached<DatastoreItemFieldOptions> _Options { get; }
        public DatastoreItemFieldOptions Options => _Options.Value;




        /// <summary>
        /// Set before AddOptions runs, so options are added only once per instance, even if
        /// AddOptions itself leads back into ToSerializable.
        /// </summary>
        bool IsPopulated = false;
        void Populate()
        {
            this.IsPopulated = true;
            this.AddOptions();
        }
        public virtual List<DatastoreItemFieldOption> OptionsGetter()
        {
            return this.Options.All;
        }

        public bool IsMultiSelect { get; set; }
        public List<Dictionary<string, string>> LegacyOptions { get; } = new List<Dictionary<string, string>>();

        /// <summary>
        /// Example: spid "news", item 7 and field "title" give "news:7:title". DomId below uses
        /// dashes instead, giving "news-7-title".
        /// </summary>
        public string Key { get { return this.Datastore.Spid + ":" + this.Item.Id.ToString() + ":" + this.Name; } }

        string _Label = null;
        public string Label
        {
            get
            {
                return _Label.OrDefault(() => this.Field.Label);
            }
            set
            {
                this._Label = value;
            }
        }

        string _HelperText = null;
        public string HelperText
        {
            get
            {
                return _HelperText.OrDefault(() => this.Field.Description);
            }
            set
            {
                this._HelperText = value;
            }
        }




        public string Value
        {
            get { return this.ValueGetter(); }
            set { this.ValueSetter(value); }
        }

        /// <summary>
        /// Draft values live in a draft slot of the item data under the field name, separate from
        /// the saved value.
        /// </summary>
        public string DraftValue
        {
            get { return this.Item.Data.GetDraft<string>(this.Field.Name); }
            set { this.Item.Data.SetDraft(this.Field.Name, value); }
        }
        public bool IsInDraftMode
        {
            get { return this.Item.Data.Get<bool>(this.Field.Name + "_isdraftmode"); }
            // Stored as an integer under the field name plus "_isdraftmode" and read back as a
            // bool.
            set { this.Item.Update(this.Field.Name + "_isdraftmode", value.ToInteger()); }
        }


        public string DomId { get { return this.Datastore.Spid + "-" + this.Item.Id.ToString() + "-" + this.Field.Name; } }

        string _Type = null;
        public string Type
        {
            get
            {
                return _Type.OrDefault(() => this.Field.Type);
            }
            set
            {
                this._Type = value;
            }
        }
        public int Priority { get; set; }

        /// <summary>
        /// Options come from AddOptions only on the first call; later calls reuse the list as it
        /// stands. Subclasses can adjust the built result through OnSerializable.
        /// </summary>
        public virtual Field ToSerializable()
        {
            if(!IsPopulated) { Populate(); };
            var data = new Serializable(this);
            OnSerializable(data);
            return data;
        }
        public virtual void OnSerializable(Serializable data) { }
        public class Serializable : Field
        {
            public Serializable(DatastoreItemField field) : base(field)
            {
            }
        }

        /// <summary>
        /// Writes straight to the store, with no draft-mode check and no "lastupdated" stamp,
        /// unlike SetValue.
        /// </summary>
        void ValueSetter(string value)
        {
            if (this.Field.IsCustomData)
            {
                this.Item.CustomData.Update(this.Field.Name, value);
            }
            else
            {
                this.Item.Data.Update(this.Field.Name, value);
            }
        }


        string ValueGetter()
        {
            if (this.Field.IsCustomData)
            {
                return this.Item.CustomData.Get(this.Field.Name);
            }
            else
            {
                // When the item data holds anything, a value starting with "[" or "{" gets a
                // leading space, so "[1,2]" comes back as " [1,2]". Custom-data values are
                // returned unchanged.
                var getResult = this.Item.Data.Get(this.Field.Name);
                if (this.Item.Data.Any)
                {
                    var firstChar = getResult.Left(1);
                    if (firstChar == "[" || firstChar == "{")
                    {
                        getResult = " " + getResult;
                    }
                }
                return getResult;
            }

        }

        public virtual void AddOptions() { }




        Cached<DatastoreItemFieldCombo> _Combo { get; }
        public DatastoreItemFieldCombo Combo => _Combo.Value;
        string _SetValueError = null;
        /// <summary>
        /// A tab refresh is queued before saving when the field asks for one. The error is reset
        /// first so a message from an earlier call cannot carry over. Because the error field is
        /// private, only the base SetValue's data save can set it, and an empty message counts as
        /// success.
        /// </summary>
        public virtual bool Update(DatastoreItemUpdateRequest request, out string errorMessage)
        {
            if (this.Field.ReloadTabOnChange)
            { request.Request.AddEditorToRefresh(this.Item.Datastore.Spid, this.Item.Id); }
            this._SetValueError = null;
            this.SetValue(request);
            errorMessage = string.IsNullOrEmpty(this._SetValueError) ? null : this._SetValueError;
            return errorMessage == null;
        }




        /// <summary>
        /// Draft mode takes priority over the custom-data flag. Only the plain data path stamps
        /// "lastupdated" with local time in the same update and records the resulting error.
        /// </summary>
        public virtual void SetValue(DatastoreItemUpdateRequest req)
        {
            if (this.IsInDraftMode == true)
            {
                this.DraftValue = req.FinalValue;
                req.Request.AddToastResponse("Your information has been saved in Draft mode.");
            }
            else if (this.Field.IsCustomData)
            {
                this.Item.CustomData.Update(this.Name, req.FinalValue);
            }
            else
            {
                this.Item.Data.Update(new Dictionary<string, string>()
                {
                    { this.Name, req.FinalValue },
                    { "lastupdated", DateTime.Now.ToString() }
                }, out var errorMessage);
                this._SetValueError = errorMessage;
            }
        }
        public virtual string HtmlEditorCss()
        {
            return string.Empty;
        }

        string _DomType = null;
        public string DomType
        {
            get
            {
                return _DomType.OrDefault(() => this.Field.Type);
            }
            set
            {
                this._DomType = value;
            }
        }

        string _HtmlAfter = null;
        public string HtmlAfter
        {
            get
            {
                // Unlike Label, the fallback here is passed as a value, so the field's HTML
                // setting is read on every get even when an override exists.
                return _HtmlAfter.OrDefault(this.Field.Html.After);
            }
            set
            {
                this._HtmlAfter = value;
            }
        }

        string _HtmlBefore = null;
        public string HtmlBefore
        {
            get
            {
                return _HtmlBefore.OrDefault(this.Field.Html.Before);
            }
            set
            {
                this._HtmlBefore = value;
            }
        }

        string _OptionsValue = null;
        public string OptionsValue
        {
            get
            {
                return _OptionsValue.OrDefault(this.Field.Options.Value);
            }
            set
            {
                this._OptionsValue = value;
            }
        }

        public InputFieldTypes DoType { get; set; }
        /// <summary>
        /// Builds a Do input from the label, the current value, DoType and the name. It adds one
        /// option per entry currently in Options.All.
        /// </summary>
        public virtual InputField ToDoInputField()
        {
            var r = new InputField()
            {
                Question = this.Label,
                Value = this.Value,
                Type = this.DoType,
                Variable = this.Name
            };
            foreach(var item in this.Options.All)
            {
                r.AddOption(item.Label, item.Value);
            }
            return r;
        }

        private Lazy<ConsoleLogger> _Logger { get; }
        public ConsoleLogger Logger => _Logger.Value;
    }
}
