/*
 * Holds the accessor delegates for an item type T: its id, spid, display name and the phrases used
 * to search for it. Each constructor sets all four properties. The overloads differ only in
 * whether the id is an int or a string, and in how the search words are supplied.
 */
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Sitepages.CMS.Views.ModelViews
{
    public class ItemConfiguration<T> 
        where T: class
    {
        public ItemConfiguration(Func<T, int> idGetter, Func<T, string> spidGetter, Func<T, string> nameGetter)
        {
            // Integer ids are turned into strings here, so GetId has the same signature whichever
            // constructor is used; an id of 42 becomes "42".
            GetId = (i) => { 
                return idGetter(i).ToString(); 
            };
            GetSpid = spidGetter;
            GetName = nameGetter;

            // The lambda calls GetName only when it runs, so the search words always follow the
            // current name. Splitting on single spaces means "Red  Shoe" gives "Red", "" and
            // "Shoe".
            GetWordsToSearch = (i) =>
            {
                return new Phrases(GetName(i).Split(' '));
            };
        }

        public ItemConfiguration(Func<T, string> idGetter, Func<T, string> spidGetter, Func<T, String> nameGetter)
        {
            GetId = idGetter;
            GetSpid = spidGetter;
            GetName = nameGetter;
            GetWordsToSearch = (i) =>
            {
                return new Phrases(GetName(i).Split(' '));
            };
        }

        public ItemConfiguration(Func<T, String> idGetter, Func<T, string> spidGetter, Func<T, String> nameGetter, Func<T, String[]> wordsToSearchGetter)
        {
            GetId = idGetter;
            GetSpid = spidGetter;
            GetName = nameGetter;
            GetWordsToSearch = (i) => {
                return new Phrases(wordsToSearchGetter(i));
            };
        }

        public ItemConfiguration(Func<T, String> idGetter, Func<T, string> spidGetter, Func<T, String> nameGetter, Func<T, Phrases> wordsToSearchGetter)
        {
            GetId = idGetter;
            GetSpid = spidGetter;
            GetName = nameGetter;
            GetWordsToSearch = wordsToSearchGetter;
        }

        public Func<T, String> GetId { get; }
        public Func<T, String> GetSpid { get; }
        public Func<T, String> GetName { get; }
        public Func<T, Phrases> GetWordsToSearch { get; }
    }
}
