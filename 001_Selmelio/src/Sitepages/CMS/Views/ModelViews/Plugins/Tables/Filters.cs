/*
 * Filters items in a CMS table using values posted as a JSON object of strings. Each filter reads
 * its own keys from that object: Key alone, or Key plus "_from", "_to" or "_isset". Empty or zero
 * values mean no constraint, so the item is kept. Filters holds the filters by Key. Its Set method
 * either builds the filter form or copies only the active values into the request data. Filter
 * keeps the items that pass every filter.
 */
using Selmelio.Core;
using Selmelio.Database.Collections;
using Selmelio.Module.Do;
using Selmelio.Module.Do.Fields;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables
{
    /// <summary>
    /// Compares the item's text with one option chosen from a select list.
    /// </summary>
    public class SelectFilter<T> : TextFilter<T>
    {
        public SelectFilter(string label, Func<T, string> valueGetter, Func<IEnumerable<InputFieldOption>> optionsGetter)
            : base(label, valueGetter)
        {
            GetOptions= optionsGetter;
        }

        private Func<IEnumerable<InputFieldOption>> GetOptions { get; }

        public override bool IsValid(T item, Dictionary<string, string> post)
        {
            var v= post.Get(Key);
            // An empty or missing selection keeps every item; otherwise the item's text is
            // compared with IsSameAs.
            if (v.IsEmpty()) return true;

            return GetValue(item).IsSameAs(v);
        }

        public override IEnumerable<InputField> ToInputField(Dictionary<string, string> post)
        {
            InputField f= new SelectField(Key, Label, post.Get(Key));
            // Options are fetched through the getter each time the form is built.
            f.Options= GetOptions().ToList();
            return new[]
            {
                f.SetColumnsTo(2).NotRequired()
            };
        }
    }
    /// <summary>
    /// Needs two keys to match: Key + "_isset" switches the filter on, and Key holds the enum value
    /// as an int.
    /// </summary>
    public class EnumFilter<T, TEnum>: Filter<T>
        where TEnum: Enum
    {
        public EnumFilter(string label, Func<T, TEnum> valueGetter)
            : base(label)
        {
            GetValue= valueGetter;
        }

        private Func<T, TEnum> GetValue { get; }

        public override IEnumerable<InputField> ToInputField(Dictionary<string, string> post)
        {

            return new InputField[]
            {
                new ToggleField(Key +"_isset", Label, post.Get<bool>(Key+ "_isset")),
                new EnumField<TEnum>(Key, Label, post.Get<int>(Key)).NotRequired()
            };
        }

        public override bool IsValid(T item, Dictionary<string, string> post)
        {
            if (!post.Get<bool>(Key + "_isset")) return true;

            // With _isset true and Key 2, only items whose enum ToValue() is 2 pass.
            return post.Get<int>(Key) == GetValue(item).ToValue();
        }
        public override void SetValue(Dictionary<string, string> values, Dictionary<string, string> post)
        {
            var isSet= post.Get<bool>(Key + "_isset");
            if (isSet)
            {
                // Nothing is written while the toggle is off, so a disabled enum filter leaves no
                // keys behind.
                values[Key + "_isset"] = "true";
                values[Key] = post.Get<int>(Key)+ "";
            }
        }
    }
    public class DateFilter<T>: Filter<T>
    {
        public DateFilter(string label, Func<T, DateTime> valueGetter): base(label)
        {
            GetValue= valueGetter;
        }

        protected Func<T, DateTime> GetValue { get; }

        public override bool IsValid(T item, Dictionary<string, string> post)
        {
            // If both dates are missing, the filter sets no constraint.
            var from= post.Get<DateTime>(Key + "_from");
            var to= post.Get<DateTime>(Key + "_to");
            if (from.IsNever() && to.IsNever()) return true;
            var v = GetValue(item);
            // The bounds are truncated to midnight and the "to" end covers its whole day. With a
            // "to" date of 5 March, an item stamped 5 March 10:00 is kept.
            if (from.IsNever()) return v.Date <= to.Date;
            // A lone "from" compares the full timestamp with midnight of that day, so the whole
            // "from" day is included.
            if (to.IsNever()) return v >= from.Date;

            return v >= from.Date && v.Date <= to.Date;
        }

        public override IEnumerable<InputField> ToInputField(Dictionary<string, string> post)
        {
            return new InputField[]
            {
                new DateField(Key + "_from", Label + " - From", post.Get<DateTime>(Key + "_from")).NotRequired(),
                new DateField(Key + "_to", Label + " - To", post.Get<DateTime>(Key + "_to")).NotRequired()
            };
        }

        public override void SetValue(Dictionary<string, string> values, Dictionary<string, string> post)
        {
            var f= post.Get<DateTime>(Key + "_from");
            var to= post.Get<DateTime>(Key + "_to");
            if (f.IsNever() && to.IsNever()) return;

            // When either end is set, both keys are written, including the unset one.
            values[Key + "_from"]= f.Dashed();
            values[Key + "_to"] = to.Dashed();
        }
    }
    /// <summary>
    /// Zero marks an unset bound, and both bounds at zero keep every item.
    /// </summary>
    public class IntegerFilter<T>: Filter<T>
    {
        public IntegerFilter(string label, Func<T, int> valueGetter): base(label)
        {
            GetValue= valueGetter;
        }

        protected Func<T, int> GetValue { get; }

        public override bool IsValid(T item, Dictionary<string, string> post)
        {
            var f= post.Get<int>(Key + "_from");
            var to = post.Get<int>(Key + "_to");
            if (f== 0 && to == 0) return true;
            var v = GetValue(item);
            // An empty "to" stays 0; above a positive "from" it leaves the range open. For example,
            // from=5 with to empty gives v >= 5.
            if (to == 0 && f > 0) return v >= f;
            // With from 0 and to 10, only values from 0 to 10 pass, so negative values drop out.
            return v >= f && v <= to;
        }

        public override IEnumerable<InputField> ToInputField(Dictionary<string, string> post)
        {
            return new InputField[]
            {
                new NumberField(Key + "_from", Label + " - From", post.Get<int>(Key + "_from")).NotRequired(),
                new NumberField(Key + "_to", Label + " - To", post.Get<int>(Key + "_to")).NotRequired()
            };
        }

        public override void SetValue(Dictionary<string, string> values, Dictionary<string, string> post)
        {
            var f = post.Get<int>(Key + "_from");
            var to = post.Get<int>(Key + "_to");
            // When both bounds are zero nothing is written; otherwise both are written as strings,
            // including a 0.
            if (f == 0 && to == 0) return;

            values[Key + "_from"] = f + "";
            values[Key + "_to"] = to + "";
        }
    }
    public class DoubleFilter<T>: Filter<T>
    {
        public DoubleFilter(string label, Func<T, double> valueGetter): base(label)
        {
            GetValue= valueGetter;
        }

        protected Func<T, double> GetValue { get; }
        public override bool IsValid(T item, Dictionary<string, string> post)
        {
            var f = post.Get<double>(Key + "_from");
            var to = post.Get<double>(Key + "_to");
            // Follows the same rules as IntegerFilter: 0 is unset, and from 2.5 with an empty "to"
            // keeps values of 2.5 or more.
            if (f == 0 && to == 0) return true;
            var v = GetValue(item);
            if (to == 0 && f > 0) return v >= f;
            return v >= f && v <= to;
        }

        public override IEnumerable<InputField> ToInputField(Dictionary<string, string> post)
        {
            return new InputField[]
            {
                new NumberField(Key + "_from", Label + " - From", post.Get<double>(Key + "_from")).NotRequired(),
                new NumberField(Key + "_to", Label + " - To", post.Get<double>(Key + "_to")).NotRequired()
            };
        }

        public override void SetValue(Dictionary<string, string> values, Dictionary<string, string> post)
        {
            var f = post.Get<double>(Key + "_from");
            var to = post.Get<double>(Key + "_to");
            if (f == 0 && to == 0) return;

            values[Key + "_from"] = f + "";
            values[Key + "_to"] = to + "";
        }
    }
    public class Filters<TRequest, T> where TRequest: class, iWebsiteRequest
        where T: class
    {
        /// <summary>
        /// Filters are keyed by Key, so adding a filter whose Key already exists replaces the
        /// earlier one.
        /// </summary>
        internal Dictionary<string, Filter<T>> All { get; } = new Dictionary<string, Filter<T>>();
        public Filters()
        {
        }
        internal void Add(Filter<T> filter)
        {
            All[filter.Key] = filter;
        }

        public Task<AsyncResult> Set(InstanceRequest<TRequest> req)
        {
            // A missing request, instance or tab list returns a failed result carrying a message,
            // instead of throwing.
            if (req == null || req.Instance == null || req.Instance.Tabs == null)
                return Task.FromResult(new AsyncResult("Invalid request or instance."));
            var mode= req.QueryString.Get("mode");
            // In input mode, the JSON in the posted "filters" field is parsed and the built form
            // is stored as data.
            if (mode == "input")
            {
                var post = ParseFilters(req.Post.Get("filters"));
                req.Request["data"]= ToInput(post);
                return Task.FromResult(AsyncResult.Success);
            }

            // Otherwise each filter copies its own keys from the raw post into r, and only when it
            // is set, so data holds just the active filter values.
            var r = new Dictionary<string, string>();
            foreach (var filter in All.Values)
            {
                filter.SetValue(r, req.Post);
            }
            req.Request["data"] = r;
            return Task.FromResult(AsyncResult.Success);
        }


        public IEnumerable<T> Filter(IEnumerable<T> items, Dictionary<string, string> post)
        {
            // Items come back as given when there are none, when the post is empty, when it has no
            // "filters" entry, or when that JSON parses to nothing; otherwise a new list holds the
            // items that pass.
            if (!items.Any() || !post.Any()
                || !post.ContainsKey("filters")
            ) return items;

            var p = ParseFilters(post.Get("filters"));
            if (!p.Any()) return items;

            var list = new List<T>();
            foreach (var item in items)
            {
                if (IsValid(item, p)) list.Add(item);
            }
            return list;
        }
        /// <summary>
        /// An item must pass every filter; the loop stops at the first filter that fails.
        /// </summary>
        private bool IsValid(T item, Dictionary<string, string> post)
        {
            foreach (var filter in All.Values)
            {
                if (!filter.IsValid(item,  post)) return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a plain two-column form titled "Filters..." and appends each filter's fields,
        /// prefilled from post.
        /// </summary>
        public Input ToInput(Dictionary<string, string> post)
        {
            var input = new Input()
            {
                Title = "Filters...",
                Type = Input.Types.Plain,
                NumberOfColumns = 2,
                Fields= new List<InputField>()
            };

            foreach (var filter in All.Values)
            {
                input.Fields.AddRange(filter.ToInputField(post));
            }

            return input;
        }

        private static Dictionary<string, string> ParseFilters(string? filtersJson)
        {
            // A null or empty string is parsed as "{}", giving an empty dictionary. Malformed JSON
            // is logged and also yields an empty dictionary, which Filter treats as no filtering.
            var json = filtersJson.IsEmpty() ? "{}" : filtersJson;
            try
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            }
            catch (Exception ex)
            {
                ConsoleLogger.Important("Filters", $"error getting filters because {ex.Message}");
                return new Dictionary<string, string>();
            }
        }



    }
}
