/*
 * Offers a dialog-driven search over the items of a master collection of type T. Input builds a
 * form with a search term, a minimum relevance and two checkbox lists of T's stringable public
 * properties. OnRequest reads those posted values, turns both JSON property lists into
 * PropertyInfo maps, and passes them to the nested OfItemsSearcher and then OfItemsTableGenerator.
 * Any failing step sets an error message on the request and stops the chain; only when both
 * succeed is the HTML shown under "Search Results".
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Selmelio.Module.SolriVan.Actions
{
    public abstract class OfItemsSearch<T> : PluginViewAction<T> where T : OfItem
    {
        public OfItemsSearch(PluginView view) : base(view)
        {
            ContainsInput = true;
            IsButton = true;
            Icon = "search";
        }

        public sealed override System.Func<InstanceRequest<SolriVanRequest>, bool> Invoke { get { return OnRequest; } }

        /// <summary>
        /// For a T named Product this reads "Search Products..."; it also serves as the dialog
        /// title.
        /// </summary>
        public override string Label { get { return "Search " + typeof(T).Name + "s..."; } }

        /// <summary>
        /// Subclasses supply the collection to search; it is fetched once per request, when the
        /// searcher is built.
        /// </summary>
        public abstract OfItems<T> GetMaster();

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            // An empty term is rejected before either property list is parsed.
            string searchTerm = req.Request.P("search");
            if (searchTerm.IsEmpty())
            {
                req.SetErrorMessage("You must enter a search term");
                return false;
            }
            // The posted integer is cast directly to the Relevance enum.
            Relevance relevance = (Relevance)req.Request.PInt("relevance");
            string[] propertiesToSearch;
            string errorMessage;
            if (!GetProps(req.Request.P("props"), out propertiesToSearch, out errorMessage))
            {
                req.SetErrorMessage($"Error getting properties to search because {errorMessage}");
                return false;
            }
            if (!GetProps(req.Request.P("propstodisplay"), out string[] propertiesToDisplay, out errorMessage))
            {
                req.SetErrorMessage($"Error getting properties to display because {errorMessage}");
                return false;
            }

            // Ticked names that are not stringable public properties of T are dropped silently:
            // for a posted ["Name","Bogus"], only Name reaches propsToSearch, provided Name is one
            // of T's stringable properties.
            Dictionary<string, PropertyInfo> allProperties = typeof(T).StringablePublicProperties();
            Dictionary<string, PropertyInfo> propsToSearch = new Dictionary<string, PropertyInfo>();
            foreach (string ppts in propertiesToSearch)
            {
                if (allProperties.TryGetValue(ppts, out PropertyInfo propInfo))
                {
                    propsToSearch[ppts] = propInfo;
                }
            }
            // The request fails only when no selected name matched; one match is enough to
            // continue.
            if (!propsToSearch.Any())
            {
                req.SetErrorMessage("None of the properties that you selected could be found.");
                return false;
            }

            Dictionary<string, PropertyInfo> propsToDisplay = new Dictionary<string, PropertyInfo>();
            foreach (string ppts in propertiesToDisplay)
            {
                if (allProperties.TryGetValue(ppts, out PropertyInfo propInfo))
                {
                    propsToDisplay[ppts] = propInfo;
                }
            }
            if (!propsToDisplay.Any())
            {
                req.SetErrorMessage("None of the properties that you selected could be found.");
                return false;
            }

            // The searcher gets the master collection, the minimum relevance and the search
            // properties; its result array then feeds the table generator, which sees only the
            // display properties.
            OfItemsSearcher searcher = new OfItemsSearcher(GetMaster(), relevance, propsToSearch);
            if (!searcher.Search(out T[] result, out errorMessage))
            {
                req.SetErrorMessage(errorMessage);
                return false;
            }
            OfItemsTableGenerator tableGen = new OfItemsTableGenerator(result, propsToDisplay);
            if (!tableGen.Generate(out string html, out errorMessage))
            {
                req.SetErrorMessage(errorMessage);
                return false;
            }
            req.SetMessageTo("Search Results", html);
            return true;
        }

        /// <summary>
        /// Accepts only a JSON array of strings: empty text, text not starting with "[", unparsable
        /// JSON and an empty array each return false with a reason, and props is null in every
        /// failure except the empty array.
        /// </summary>
        private bool GetProps(string json, out string[] props, out string errorMessage)
        {
            if (json.IsEmpty())
            {
                props = null;
                errorMessage = $"json is empty";
                return false;
            }
            if (!json.StartsWith("["))
            {
                props = null;
                errorMessage = $"json is invalid";
                return false;
            }
            try
            {
                props = JsonConvert.DeserializeObject<string[]>(json);
                if (props.Length == 0)
                {
                    errorMessage = $"No items selected";
                    return false;
                }
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                props = null;
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Both checkbox lists are filled from the same stringable public properties sorted by
        /// name, each option using the property name as label and value, so the posted JSON lists
        /// carry names that OnRequest can look up.
        /// </summary>
        public sealed override Input Input(InstanceRequest<SolriVanRequest> req)
        {
            Input input = new Input
            {
                Type = Selmelio.Module.Do.Input.Types.Dialog,
                Title = this.Label,
                NumberOfColumns = 1
            };
            input.AddField("Enter Search Term", InputFieldTypes.Text, "search");
            input.AddField("Minimum Relevance", "relevance", Relevance.Related);
            var props = input.AddField("Properties to Search", InputFieldTypes.Checkboxes, "props"); ;
            foreach (var ppl in typeof(T).StringablePublicProperties().OrderBy(p => p.Key))
            {
                props.AddOption(ppl.Key, ppl.Key);
            }
            var propsToDisplay = input.AddField("Properties to Display", InputFieldTypes.Checkboxes, "propstodisplay"); ;
            foreach (var ppl in typeof(T).StringablePublicProperties().OrderBy(p => p.Key))
            {
                propsToDisplay.AddOption(ppl.Key, ppl.Key);
            }
            return input;
        }

        /// <summary>
        /// The property map is copied into a ConcurrentDictionary at construction, so later changes
        /// to the caller's dictionary do not reach the searcher.
        /// </summary>
        public class OfItemsSearcher
        {
            public OfItemsSearcher(OfItems<T> master, Relevance minimumRelevance, Dictionary<string, PropertyInfo> propsToSearch)
            {
                Master = master;
                MinimumRelevance = minimumRelevance;
                PropertiesToSearch = new ConcurrentDictionary<string, PropertyInfo>(propsToSearch);
            }

            private OfItems<T> Master { get; }

            private ConcurrentDictionary<string, PropertyInfo> PropertiesToSearch { get; }

            private Relevance MinimumRelevance { get; }

            public bool Search(out T[] result, out string errorMessage)
            {
                result = null;
                errorMessage = "Not implemented";
                return false;
            }
        }

        /// <summary>
        /// Pairs the found items with the properties to show; the display map is likewise copied at
        /// construction.
        /// </summary>
        public class OfItemsTableGenerator
        {
            public OfItemsTableGenerator(T[] items, Dictionary<string, PropertyInfo> propsToDisplay)
            {
                Items = items;
                PropertiesToDisplay = new ConcurrentDictionary<string, PropertyInfo>(propsToDisplay);
            }

            private T[] Items { get; }

            private ConcurrentDictionary<string, PropertyInfo> PropertiesToDisplay {  get; }

            public bool Generate(out string html, out string errorMessage)
            {
                html = null;
                errorMessage = "table generator not implemented";
                return false;
            }
        }
    }
}
