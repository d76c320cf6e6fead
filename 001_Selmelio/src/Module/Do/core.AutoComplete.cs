/*
 * Answers autocomplete queries by sending them first by request type and then by provider name.
 * AutoCompletes keeps one provider collection per request type, keyed by the type's full name,
 * with WebsiteRequest and ArgyleFoxRequest present from the start. Each
 * AutoCompleteProviders<TRequest> lazily finds plugin types derived from
 * AutoCompleteProvider<TRequest>, creates them with the website and keys them by type full name.
 * Process reads "provider" and "term" from the request, picks the provider and asks it for values.
 * The provider bases score their items against the term, keep matches of at least PartialMatch,
 * order them by relevance and cut the list to Limit().
 */
using Selmelio.Core;
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Selmelio.Module.Do {
    public class AutoCompletes {
        private API API { get; }

        private iWebsite WEBSITE => API.WEBSITE;

        public AutoCompletes(API api) {
            API = api;
            // The registry is built on first access to All rather than in the constructor.
            _All = this.GetLazy(AllGetter);
        }

        private Lazy<ConcurrentDictionary<string, AutoCompleteProviders>> _All { get; }
        public ConcurrentDictionary<string, AutoCompleteProviders> All => _All.Value;
        private ConcurrentDictionary<string, AutoCompleteProviders> AllGetter() {
            return new ConcurrentDictionary<string, AutoCompleteProviders>(new Dictionary<string, AutoCompleteProviders> {
                { typeof(WebsiteRequest).FullName, new AutoCompleteProviders<WebsiteRequest>(WEBSITE) },
                { typeof(Module.SolriVan.ArgyleFoxRequest).FullName, new AutoCompleteProviders<Module.SolriVan.ArgyleFoxRequest>(WEBSITE) }
            });
        }

        public void Add<TRequest>() where TRequest : class, iWebsiteRequest {
            // TryAdd leaves an existing entry in place, so registering a request type a second
            // time has no effect.
            this.All.TryAdd(typeof(TRequest).FullName, new AutoCompleteProviders<TRequest>(WEBSITE));
        }
        /// <summary>
        /// Returns false with a message when no collection is registered for TRequest. Otherwise
        /// the result and message come from the collection's Process.
        /// </summary>
        public bool GetValues<TRequest>(TRequest req, out AutoCompleteValue[] results, out string errorMessage) where TRequest : class, iWebsiteRequest {

            if (!GetProviders<TRequest>(out AutoCompleteProviders<TRequest> providers)) {
                results = null;
                errorMessage = $"Could not find providers collection for " + typeof(TRequest).FullName;
                return false;
            }
            return providers.Process(req, out results, out errorMessage);
        }
        public bool GetSelectionInputs<TRequest>(TRequest req, out InputField[] results, out string errorMessage) where TRequest : class, iWebsiteRequest {
            if (!GetProviders<TRequest>(out AutoCompleteProviders<TRequest> collection)) {
                results = null;
                errorMessage = $"Could not find providers collection for " + typeof(TRequest).FullName;
                return false;
            }
            return collection.GetSelectionInputs(req, out results, out errorMessage);
        }

        /// <summary>
        /// Looks the collection up by TRequest's full name and then casts it. This fails both when
        /// the name is absent and when the stored collection is not an
        /// AutoCompleteProviders&lt;TRequest&gt;.
        /// </summary>
        private bool GetProviders<TRequest>(out AutoCompleteProviders<TRequest> providers) where TRequest : class, iWebsiteRequest {
            var type = typeof(TRequest);
            if (!All.TryGetValue(type.FullName, out var p)) {
                providers = null;
                return false;
            }
            providers = p as AutoCompleteProviders<TRequest>;
            return providers != null;
        }
    }

    /// <summary>
    /// The JSON names are label, value and imageurl. FieldsToInsert has no JsonProperty, so
    /// Newtonsoft.Json serializes it under its own property name.
    /// </summary>
    public class AutoCompleteValue : iSerializable {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("imageurl")]
        public string ImageUrl { get; set; }

        public InputField[] FieldsToInsert { get; set; }
    }

    public abstract class AutoCompleteProvider<TRequest> where TRequest : class, iWebsiteRequest {
        /// <summary>
        /// Default cap on the number of values GetValues returns, used unless a provider overrides
        /// Limit.
        /// </summary>
        public const int DefaultLimit = 29;
        public abstract AutoCompleteValue[] GetValues(TRequest req, Term term);

        public iWebsite WEBSITE { get; }
        public AutoCompleteProvider(iWebsite website) {
            WEBSITE = website;
        }

        public virtual int Limit() {
            return DefaultLimit;
        }
        /// <summary>
        /// By default there are no follow-up fields: an empty array, a null message and success for
        /// any id.
        /// </summary>
        public virtual bool GetSelectionInputs(int id, out InputField[] fields, out string errorMessage) {
            fields = new InputField[0];
            errorMessage = null;
            return true;
        }
    }

    /// <summary>
    /// Provider for item lists that do not depend on the request; the query string is ignored and
    /// GetItems() supplies the items.
    /// </summary>
    public abstract class AutoCompleteProvider<TRequest, T> : AutoCompleteProviderBase<TRequest, T> where TRequest : class, iWebsiteRequest where T : OfItem {
        public abstract T[] GetItems();
        public AutoCompleteProvider(iWebsite website) : base(website) {
        }
        public override T[] GetItems(Dictionary<string, string> queryString) {
            return GetItems();
        }
    }

    /// <summary>
    /// Shared scoring pipeline: a subclass supplies the items and may override the label, image,
    /// fields to insert or the final value mapping.
    /// </summary>
    public abstract class AutoCompleteProviderBase<TRequest, T> : AutoCompleteProvider<TRequest> where TRequest : class, iWebsiteRequest where T : OfItem {
        public abstract T[] GetItems(Dictionary<string, string> queryString);
        public AutoCompleteProviderBase(iWebsite website) : base(website) { }

        public virtual string GetLabel(T item) {
            return item.Name;
        }

        public override AutoCompleteValue[] GetValues(TRequest req, Term term) {
            // Hands the request's query string to the overload below, so subclasses can filter
            // items by query parameters.
            var results = GetValues(term, req.Request.QueryString);
            return results;
        }

        /// <summary>
        /// Each item is scored against its search phrases, and anything below PartialMatch is
        /// dropped. Survivors are ordered by relevance, highest first; LINQ's OrderByDescending is
        /// stable, so ties keep the GetItems order. Then the first Limit() are taken. For example,
        /// with 50 items of which 35 match and the default limit, the 29 best are returned.
        /// </summary>
        public virtual AutoCompleteValue[] GetValues(Term term, Dictionary<string, string> queryString) {
            return GetItems(queryString)
                .Select(i => GetResult(i, term.GetRelevance(i.GetSearchPhrases())))
                .Where(i => i.Relevance >= Relevance.PartialMatch)
                .OrderByDescending(i => i.Relevance)
                .Take(this.Limit())
                .Select(i => ToValue(i)).ToArray();
        }

        /// <summary>
        /// The constructor sets Label to the item's Name and Value to its id. GetResult then
        /// replaces Label with GetLabel, so overriding GetLabel changes the shown text while the
        /// posted value stays the id.
        /// </summary>
        public class Result {
            public Result(T item, Relevance relevance) {
                this.Item = item;
                this.Relevance = relevance;
                this.Label = item.Name;
                this.Value = item.Id.ToString();
            }

            public T Item { get; set; }
            public Relevance Relevance { get; set; }
            public string Value { get; set; }
            public string Label { get; set; }
            public string ImageUrl { get; set; }
            public InputField[] FieldsToInsert { get; set; }
        }

        public virtual Result GetResult(T item, Relevance relevance) {
            return new Result(item, relevance) {
                Label = this.GetLabel(item),
                ImageUrl = this.GetImageUrl(item),
                FieldsToInsert = this.GetFieldsToInsert(item)
            };
        }
        public virtual string GetImageUrl(T item) {
            return string.Empty;
        }
        /// <summary>
        /// Null by default, so values carry no fields to insert unless this is overridden.
        /// </summary>
        public virtual InputField[] GetFieldsToInsert(T item) {
            return null;
        }
        public virtual AutoCompleteValue ToValue(Result result) {
            return new AutoCompleteValue {
                Label = result.Label,
                Value = result.Value,
                ImageUrl = result.ImageUrl,
                FieldsToInsert = result.FieldsToInsert
            };
        }
    }

    /// <summary>
    /// Provider whose items depend on a parent read from the query string.
    /// </summary>
    public abstract class AutoCompleteProvider<TRequest, TParent, T> : AutoCompleteProviderBase<TRequest, T> where TRequest : class, iWebsiteRequest where T : OfItem {
        public abstract T[] GetItems(TParent parent);
        public abstract bool GetParent(Dictionary<string, string> queryString, out TParent parent);

        public AutoCompleteProvider(iWebsite website) : base(website) {
        }

        /// <summary>
        /// Sealed so that parent resolution always runs. When GetParent fails the item list is
        /// empty and GetValues returns no values.
        /// </summary>
        public sealed override T[] GetItems(Dictionary<string, string> queryString) {
            if (!GetParent(queryString, out TParent parent)) {
                return new T[0];
            }
            return GetItems(parent);
        }
    }


    /// <summary>
    /// Non-generic base that lets collections for different request types share one dictionary in
    /// AutoCompletes.
    /// </summary>
    public abstract class AutoCompleteProviders {
        protected AutoCompleteProviders() {

        }
    }

    public class AutoCompleteProviders<TRequest> : AutoCompleteProviders where TRequest : class, iWebsiteRequest {
        public iWebsite WEBSITE { get; }
        ConsoleLogger Logger { get; }
        public AutoCompleteProviders(iWebsite website) {
            WEBSITE = website;
            Logger = WEBSITE.SERVICE.GetLogger(this);
            this._Types = this.GetLazy(TypesGetter);
            this._All = this.GetLazy(AllGetter);
        }

        #region Types

        private Lazy<ConcurrentDictionary<string, Type>> _Types { get; }
        internal ConcurrentDictionary<string, Type> Types => this._Types.Value;
        /// <summary>
        /// Keyed by type full name; if the same full name appears twice, only the first is kept.
        /// </summary>
        private ConcurrentDictionary<string, Type> TypesGetter() {
            var types = new ConcurrentDictionary<string, Type>();
            foreach (var t in WEBSITE.Plugins.TypesFor<AutoCompleteProvider<TRequest>>()) {
                types.TryAdd(t.FullName, t);
            }
            return types;
        }
        #endregion
        #region All
        private Lazy<ConcurrentDictionary<string, AutoCompleteProvider<TRequest>>> _All { get; }
        internal ConcurrentDictionary<string, AutoCompleteProvider<TRequest>> All => this._All.Value;
        /// <summary>
        /// Each provider is created with the website as its only constructor argument. A type that
        /// cannot be built that way, or that does not cast, is logged and left out rather than
        /// stopping the others. The keys are type full names, which the "provider" query value must
        /// match.
        /// </summary>
        private ConcurrentDictionary<string, AutoCompleteProvider<TRequest>> AllGetter() {
            var all = new ConcurrentDictionary<string, AutoCompleteProvider<TRequest>>();
            foreach (var type in this.Types.Values) {
                try {
                    if (Activator.CreateInstance(type, WEBSITE) is AutoCompleteProvider<TRequest> provider) {
                        all.TryAdd(type.FullName, provider);
                    } else {
                        Logger.Important($"{type.FullName} failed to activate.");
                    }
                } catch (Exception ex) {
                    Logger.Important($"{type.FullName} could not be activated because {ex.Message}.");
                }
            }
            return all;
        }
        #endregion


        /// <summary>
        /// On failure the error goes onto the request. On success the values are stored under the
        /// "data" key.
        /// </summary>
        public void Process(TRequest req) {
            if (!Process(req, out AutoCompleteValue[] results, out string errorMessage)) {
                req.SetErrorMessage(errorMessage);
                return;
            }
            req["data"] = results;
        }
        public bool Process(TRequest req, out AutoCompleteValue[] results, out string errorMessage) {
            // Spaces are turned back into '+'. Nested type full names contain '+', and URL
            // decoding turns '+' into a space.
            string providerName = req.Q("provider").DoReplace(" ", "+");
            if (providerName.IsEmpty()) {
                errorMessage = "No autocomplete provider defined in query string.";
                results = null;
                return false;
            }
            // A blank term succeeds with no values before the provider is looked up, so an unknown
            // provider name is reported only when a term is present.
            var q = req.Q("term").Trim();
            if (q.IsEmpty()) {
                results = new AutoCompleteValue[0] ;
                errorMessage = null;
                return true;
            }
            Term term = new Term(q);
            if (!this.All.TryGetValue(providerName, out AutoCompleteProvider<TRequest> provider)) {
                errorMessage = "Provider not found [" + typeof(TRequest).FullName + "]";
                results = null;
                return false;
            }
            results = provider.GetValues(req, term);
            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Resolves the provider the same way as Process but needs no term. The request's Id
        /// selects the item whose follow-up fields are returned.
        /// </summary>
        internal bool GetSelectionInputs(TRequest req, out InputField[] results, out string errorMessage) {
            string providerName = req.Q("provider").DoReplace(" ", "+");
            if (providerName.IsEmpty()) {
                errorMessage = "No autocomplete provider defined in query string.";
                results = null;
                return false;
            }
            if (!this.All.TryGetValue(providerName, out AutoCompleteProvider<TRequest> provider)) {
                errorMessage = "Provider not found [" + typeof(TRequest).FullName + "]";
                results = null;
                return false;
            }
            return provider.GetSelectionInputs(req.Id, out results, out errorMessage);
        }
    }
}
