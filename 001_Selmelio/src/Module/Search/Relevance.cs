namespace Selmelio.Module.Search
{
    /// <summary>
    /// How well a search term matches an item's phrases, from no match to an exact one. The
    /// members are ordered, so a relevance can be compared with a minimum (relevance &gt;=
    /// Relevance.PartialMatch).
    /// </summary>
    public enum Relevance
    {
        /// <summary>
        /// No word of the term was found.
        /// </summary>
        None = 0,

        /// <summary>
        /// At least one word of the term was found, but not all of them.
        /// </summary>
        Low = 1,

        /// <summary>
        /// Every word of the term was found, at least one of them only inside a longer word
        /// ("ohn" in "John").
        /// </summary>
        Related = 2,

        /// <summary>
        /// Every word of the term starts a word of the phrases ("jo sm" for "John Smith").
        /// </summary>
        PartialMatch = 3,

        /// <summary>
        /// The whole term stands inside one phrase ("red ha" in "Big Red Hat").
        /// </summary>
        Medium = 4,

        /// <summary>
        /// Every word of the term is a whole word of the phrases ("hat red" for "Big Red Hat").
        /// </summary>
        EveryWord = 5,

        /// <summary>
        /// One phrase is the term itself, ignoring case and spacing.
        /// </summary>
        High = 6
    }
}
