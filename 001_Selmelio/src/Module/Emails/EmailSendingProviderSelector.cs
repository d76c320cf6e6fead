/*
 * Defines a datastore field type for choosing an email sending provider. The search runs over
 * every provider from the website's emails API and matches on type name, and each result carries
 * the provider's id, name and enabled flag.
 */
using System.Linq;
using Selmelio.Core;
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS;
using ArgyleFoxFieldTypes = Selmelio.Module.SolriVan.FieldTypes;
using ArgyleFoxField = Selmelio.Module.SolriVan.DatastoreField;

namespace Selmelio.Module.Emails
{
    [SolriVan.FieldType(NAME, "Email Sending Provider")]
    public class EmailSendingProviderSelector : ArgyleFoxFieldTypes.SearchField<EmailSendingProvider>
    {
        public const string NAME = "emailsendingproviderselector";


        public EmailSendingProviderSelector(DatastoreItem item, ArgyleFoxField @field)
            : base(item, @field) { }

        /// <summary>
        /// The stored value is converted to an integer before lookup, and if Get returns null the
        /// shown name is null too.
        /// </summary>
        public override string GetCurrentValueName(string id) => WEBSITE.EmailsAPI().EmailSendingProviders.Get(id.ToInteger())?.Name;

        public override EmailSendingProvider[] GetItemsToSearch() => WEBSITE.EmailsAPI().EmailSendingProviders.All.Values.ToArray();
        public override string GetName(EmailSendingProvider item) => item.TypeName;

        /// <summary>
        /// Only the type name is scored against the term, so typing a provider's display name does
        /// not raise its relevance.
        /// </summary>
        public override Relevance GetRelevance(EmailSendingProvider item, Search.Term term)
            => term.GetRelevance(new Search.Phrases(item.TypeName));

        public override ArgyleFoxFieldTypes.SearchResult ToSearchResult(EmailSendingProvider item, Relevance relevance)
            => new ArgyleFoxFieldTypes.SearchResult(relevance, item.Id, item.Name, item.IsEnabled);

        /// <summary>
        /// Type is set to NAME, which ties the model to this field class, and ReloadTabOnChange
        /// makes a new selection reload the tab.
        /// </summary>
        public static ArgyleFoxField.Model ToModel(string name, string label = "Email Sending Provider", string description = null)
            => new ArgyleFoxField.Model { Name = name, Label = label, Type = NAME, Description = description, ReloadTabOnChange = true };
    }
}
