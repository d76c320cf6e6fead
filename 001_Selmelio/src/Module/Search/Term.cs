using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Search
{
    /// <summary>
    /// A search query and its words, and the scoring of an item's phrases against it. The query
    /// and the phrases are read the same way: lower case, accents taken off, split on spaces,
    /// with the punctuation around a word dropped ("Hat," is "hat") and, when asked, the
    /// punctuation inside it as well ("O'Neil's" is "oneils", "e-mail" is "email").
    /// </summary>
    public class Term
    {
        /// <summary>
        /// How well one word of the term matches one word of a phrase.
        /// </summary>
        private const int ExactWord = 3;
        private const int WordStart = 2;
        private const int InsideWord = 1;

        /// <summary>
        /// A word matched through one of its other forms (a plural, a synonym) counts for a little
        /// less in the score than the word itself.
        /// </summary>
        private const double AlternativeWeight = 0.9;

        /// <summary>
        /// Every word counts, punctuation inside words is kept, and neither synonyms nor the site's
        /// term modifiers are used.
        /// </summary>
        public Term(string value) : this(value, 1, false, false, false)
        {
        }

        /// <param name="value">The query as typed.</param>
        /// <param name="minimumWordLength">Shorter words are left out of the search.</param>
        /// <param name="stripPunctuation">Drops the punctuation inside words too, in the query and
        /// in the phrases.</param>
        /// <param name="allowSynonyms">Also finds each word by its other forms: its plural or
        /// singular and the synonyms kept by the site's search module.</param>
        /// <param name="allowTermModifier">Rewrites the query with the site's term modifiers
        /// before it is split into words.</param>
        public Term(string value, int minimumWordLength, bool stripPunctuation, bool allowSynonyms, bool allowTermModifier)
        {
            // Value keeps the case of the query but not its outer or repeated spaces, so two
            // queries that differ only in spacing share one Value (searchers cache by Value).
            Value = string.Join(" ", (value ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            MinimumWordLength = Math.Max(1, minimumWordLength);
            IsPunctuationStripped = stripPunctuation;

            var text = Value;
            var api = allowSynonyms || allowTermModifier ? GetSearchAPI() : null;
            if (allowTermModifier && api != null)
            {
                text = api.TermModifiers.Modify(text);
            }

            Words = SplitWords(text)
                .Where(w => w.Length >= MinimumWordLength)
                .Select(w => new Word(w, allowSynonyms && api != null ? GetAlternatives(api, w) : new string[0]))
                .ToArray();
            Normalized = string.Join(" ", Words.Select(w => w.Value));
        }

        /// <summary>
        /// The query, trimmed, with single spaces between its parts.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// The words searched for, read as described above, in the order typed.
        /// </summary>
        public Word[] Words { get; }

        public int MinimumWordLength { get; }

        public bool IsPunctuationStripped { get; }

        /// <summary>
        /// True when no word is left to search for.
        /// </summary>
        public bool IsEmpty => Words.Length == 0;

        /// <summary>
        /// The words joined by single spaces.
        /// </summary>
        private string Normalized { get; }

        public override string ToString() => Value;

        /// <summary>
        /// One word of the term and its other forms.
        /// </summary>
        public class Word
        {
            public Word(string value) : this(value, new string[0])
            {
            }

            public Word(string value, string[] alternatives)
            {
                Value = value;
                Alternatives = alternatives ?? new string[0];
            }

            public string Value { get; }

            /// <summary>
            /// Plurals, singulars and synonyms the word is also found by.
            /// </summary>
            public string[] Alternatives { get; }

            public override string ToString() => Value;
        }

        /// <summary>
        /// The relevance band of the phrases for this term.
        /// </summary>
        public Relevance GetRelevance(Phrases phrases)
        {
            return GetRelevanceScore(phrases).Relevance;
        }

        /// <summary>
        /// Scores the phrases against this term. The band is the highest that applies: High when a
        /// phrase is the term itself; EveryWord when each word of the term is a whole word of the
        /// phrases; Medium when the term, of two words or more, stands in one phrase as typed from
        /// the start of a word; PartialMatch when each word of the term starts a word; Related
        /// when each word is at least inside a word; Low when some word is found; None otherwise.
        /// The score (0 to 125) orders items inside a band: the average quality of the word
        /// matches (whole word, start of a word, inside a word), a little less for matches in
        /// later phrases or through another form of the word, plus up to 10 for how much of the
        /// best phrase the term covers (so "Hat" scores above "Hat Rack Hook" for "hat"), plus 5
        /// when the words stand in a phrase in the order typed, plus 10 for an exact phrase.
        /// </summary>
        public RelevanceScore GetRelevanceScore(Phrases phrases)
        {
            if (IsEmpty || phrases == null || phrases.Count == 0)
            {
                return RelevanceScore.None;
            }

            var best = new int[Words.Length];
            var weighted = new double[Words.Length];
            var isExactPhrase = false;
            var isContiguous = false;
            double coverage = 0;

            var index = 0;
            foreach (var text in phrases)
            {
                var phraseWords = SplitWords(text);
                if (phraseWords.Length == 0) continue;
                var phrase = string.Join(" ", phraseWords);
                // Each later phrase weighs 5% less than the one before it, down to half.
                var weight = Math.Max(0.5, 1.0 - 0.05 * index++);

                if (phrase == Normalized)
                {
                    isExactPhrase = true;
                }
                if (Words.Length > 1 && (phrase.StartsWith(Normalized, StringComparison.Ordinal) || phrase.Contains(" " + Normalized, StringComparison.Ordinal)))
                {
                    isContiguous = true;
                }

                var covered = 0;
                foreach (var phraseWord in phraseWords)
                {
                    var isCovered = false;
                    for (int w = 0; w < Words.Length; w++)
                    {
                        var q = Compare(Words[w], phraseWord, out var isAlternative);
                        if (q == 0) continue;
                        if (q >= WordStart) isCovered = true;
                        if (q > best[w]) best[w] = q;
                        var value = q * weight * (isAlternative ? AlternativeWeight : 1);
                        if (value > weighted[w]) weighted[w] = value;
                    }
                    if (isCovered) covered++;
                }
                coverage = Math.Max(coverage, (double)covered / phraseWords.Length);
            }

            Relevance relevance;
            if (isExactPhrase) relevance = Relevance.High;
            else if (best.All(q => q == ExactWord)) relevance = Relevance.EveryWord;
            else if (isContiguous) relevance = Relevance.Medium;
            else if (best.All(q => q >= WordStart)) relevance = Relevance.PartialMatch;
            else if (best.All(q => q >= InsideWord)) relevance = Relevance.Related;
            else if (best.Any(q => q >= InsideWord)) relevance = Relevance.Low;
            else return RelevanceScore.None;

            var quality = weighted.Sum() / (ExactWord * Words.Length);
            var score = 100 * quality + 10 * coverage + (isContiguous ? 5 : 0) + (isExactPhrase ? 10 : 0);
            return new RelevanceScore(relevance, Math.Round(score, 2));
        }

        /// <summary>
        /// The best match of the word, or of one of its other forms, with the phrase word: 3 when
        /// they are the same, 2 when the phrase word starts with it, 1 when it holds it further
        /// in, 0 otherwise.
        /// </summary>
        private static int Compare(Word word, string phraseWord, out bool isAlternative)
        {
            isAlternative = false;
            var q = Compare(word.Value, phraseWord);
            foreach (var alternative in word.Alternatives)
            {
                if (q == ExactWord) break;
                var a = Compare(alternative, phraseWord);
                if (a > q)
                {
                    q = a;
                    isAlternative = true;
                }
            }
            return q;
        }

        private static int Compare(string termWord, string phraseWord)
        {
            if (termWord.Length == 0) return 0;
            if (phraseWord == termWord) return ExactWord;
            if (phraseWord.StartsWith(termWord, StringComparison.Ordinal)) return WordStart;
            if (phraseWord.Contains(termWord, StringComparison.Ordinal)) return InsideWord;
            return 0;
        }

        /// <summary>
        /// Lower-cases the text, takes the accents off its letters and splits it on white space;
        /// the punctuation around each word is dropped, and the punctuation inside it too when
        /// IsPunctuationStripped. "Café-Bar, O'Neil's" gives "cafe-bar", "o'neil's" (or "cafebar",
        /// "oneils").
        /// </summary>
        private string[] SplitWords(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return new string[0];

            var words = new List<string>();
            foreach (var part in text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                var word = Normalize(part);
                if (word.Length > 0) words.Add(word);
            }
            return words.ToArray();
        }

        private string Normalize(string part)
        {
            var decomposed = part.ToLowerInvariant().Normalize(NormalizationForm.FormD);
            var word = new StringBuilder();
            foreach (var c in decomposed)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                if (IsPunctuationStripped && !char.IsLetterOrDigit(c)) continue;
                word.Append(c);
            }

            // The punctuation around the word goes in any case.
            var start = 0;
            var end = word.Length - 1;
            while (start <= end && !char.IsLetterOrDigit(word[start])) start++;
            while (end >= start && !char.IsLetterOrDigit(word[end])) end--;
            return start > end ? string.Empty : word.ToString(start, end - start + 1);
        }

        /// <summary>
        /// The word's plurals or singulars and its synonyms, read the same way as the words.
        /// </summary>
        private string[] GetAlternatives(API api, string word)
        {
            return api.Synonyms.Get(word)
                .Select(Normalize)
                .Where(a => a.Length > 0 && a != word)
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// The search module of the running website, or null when there is none yet.
        /// </summary>
        private static API GetSearchAPI()
        {
            var website = Selmelio.Sitepages.CMS.Website.INSTANCE;
            return website == null ? null : website.SearchAPI();
        }
    }
}
