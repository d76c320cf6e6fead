/*
 * Table filters that decide whether an item passes, using values posted under each filter's Key.
 * The base class fixes the label and the Key, the generic layer adds IsValid for items of type T,
 * and BooleanFilter and TextFilter each build their input fields from the posted values, test
 * items, and copy non-empty values into a result dictionary through SetValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Core;
using Selmelio.Module;
using Selmelio.Module.Do;
using Selmelio.Module.Do.Fields;
using Selmelio.Module.Pages3;
using Selmelio.Module.Pages3.Content;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables
{
    public abstract class Filter
    {
        public abstract void SetValue(Dictionary<string, string> result, Dictionary<string, string> post);

        public abstract IEnumerable<InputField> ToInputField(Dictionary<string, string> post);


        public Filter(string label) {
            this.Label = label;
            // The key joins the MD5 of the runtime type's full name and of the label, so two
            // filters of the same type and label share one key, while generic arguments in the
            // full name separate otherwise equal filters.
            this.Key = (GetType().FullName.ToMD5() + label.ToMD5());
        }

        public FilterTypes InputType { get; protected set; }

        public string Label { get; }
        public string Key { get; }
    }


    public abstract class Filter<T> : Filter
    {
        public abstract bool IsValid(T value, Dictionary<string, string> post);

        public Filter(string label) : base (label)
        { }
    }

    public class BooleanFilter<T> : Filter<T>
    {
        public BooleanFilter(string label, Func<T, bool> valueGetter) : base(label) {
            this.GetValue = valueGetter;
        }

        protected Func<T,bool> GetValue { get; }

        public override bool IsValid(T item, Dictionary<string,string> post)
        {
            // Any option other than Enabled or Disabled, such as NotSet, lets every item pass.
            switch ((BooleanFilterOptions)post.Get<int>(Key)) {
                case BooleanFilterOptions.Enabled:
                    return GetValue(item);

                case BooleanFilterOptions.Disabled:
                    return !GetValue(item);

                default:
                    return true;
            }
        }

        public override IEnumerable<InputField> ToInputField(Dictionary<string,string> post)
        {
            // The field is prefilled with the posted option so the form keeps its state.
            yield return new EnumField<BooleanFilterOptions>(Key, Label, post.Get<int>(Key))
                           .NotRequired();
        }

        /// <summary>
        /// Stores nothing for NotSet, so an unset filter adds no entries to the saved values.
        /// </summary>
        public override void SetValue(Dictionary<string, string> values, Dictionary<string, string> post)
        {
            var filterValue = (BooleanFilterOptions)post.Get<int>(Key);
            if (filterValue == BooleanFilterOptions.NotSet)
                return;

           values[Key] = ((int)filterValue).ToString();
        }
    }

    public class TextFilter<T> : Filter<T> {
        public StringComparison StringComparison { get; set; } = StringComparison.InvariantCultureIgnoreCase;

        public TextFilter(string label, Func<T, string> valueGetter) : base(label) {
            this.GetValue = valueGetter;
        }

        protected Func<T, string> GetValue { get; }

        public override bool IsValid(T item, Dictionary<string,string> post)
        {
            // The match type is posted under the filter key with "_matchtype" appended.
            var searchValue = post.Get(Key);
            var matchType = (TextMatchTypes)post.Get<int>(Key + "_matchtype");

            // An empty search lets every item pass, except with NotEqual, which still compares
            // against the empty value.
            if (searchValue.IsEmpty() && matchType != TextMatchTypes.NotEqual)
                return true;

            switch (matchType)
            {
                case TextMatchTypes.Equals:
                    // Equals and NotEqual use IsSameAs, so the StringComparison setting and
                    // AsCaseSensitive only affect the other match types.
                    return GetValue(item).IsSameAs(searchValue);

                case TextMatchTypes.NotEqual:
                    return !GetValue(item).IsSameAs(searchValue);

                case TextMatchTypes.DoesNotContain:
                    return !GetValue(item).Contains(searchValue, StringComparison);

                case TextMatchTypes.StartsWith:
                    return GetValue(item).StartsWith(searchValue, StringComparison);

                case TextMatchTypes.EndsWith:
                    return GetValue(item).EndsWith(searchValue, StringComparison);

                // Any match type not named above falls back to a substring test.
                default:
                    return GetValue(item).Contains(searchValue, StringComparison);
            }
        }
        public override IEnumerable<InputField> ToInputField(Dictionary<string,string> post)
        {
            // The match type field comes before the text field.
            yield return GetMatchTypeField(post);

            yield return new TextField(Key, Label, post.Get(Key))
                .NotRequired();
        }

        protected InputField GetMatchTypeField(Dictionary<string,string> post)
        {
            return new EnumField<TextMatchTypes>(Key + "_matchtype", Label,
                                (TextMatchTypes)post.Get<int>(Key + "_matchtype"))
                            .NotRequired();
        }

        /// <summary>
        /// Switches to culture-invariant case-sensitive comparison and returns the filter for
        /// chaining.
        /// </summary>
        public TextFilter<T> AsCaseSensitive()
        {
            this.StringComparison = StringComparison.InvariantCulture;
            return this;
        }

        public override void SetValue(Dictionary<string, string> values, Dictionary<string, string> post)
        {
            var value = post.Get(Key);
            // Nothing is saved for an empty search, match type included, so a NotEqual filter with
            // empty text is not kept.
            if(!value.IsEmpty()) {
                values[Key] = value;
                values[Key + "_matchtype"] = post.Get<int>(Key + "_matchtype").ToString();
            }
        }
    }
}
