// Stand-in for NetSpell: the members of NetSpell.SpellChecker.Spelling and
// NetSpell.SpellChecker.Dictionary.WordDictionary that the site's spell checker calls, with
// WeCantSpell.Hunspell doing the checking and the suggestions.
using System.Collections;
using System.Text.RegularExpressions;
using WeCantSpell.Hunspell;

namespace NetSpell.SpellChecker.Dictionary
{
    /// <summary>
    /// The words of one language, read from a Hunspell dictionary in DictionaryFolder:
    /// DictionaryFile ("en-US.dic" unless set) with the .aff file of the same name, or else the
    /// first .dic file of the folder.
    /// </summary>
    public class WordDictionary
    {
        public string DictionaryFolder { get; set; } = string.Empty;
        public string DictionaryFile { get; set; } = "en-US.dic";
        public bool Initialized { get; private set; }

        internal WordList Words { get; private set; }

        public void Initialize()
        {
            var path = Path.Combine(DictionaryFolder, DictionaryFile);
            if (!File.Exists(path))
            {
                path = Directory.Exists(DictionaryFolder)
                    ? Directory.EnumerateFiles(DictionaryFolder, "*.dic").OrderBy(f => f).FirstOrDefault()
                    : null;
                if (path == null)
                {
                    throw new FileNotFoundException("No dictionary file was found in " + DictionaryFolder, Path.Combine(DictionaryFolder, DictionaryFile));
                }
            }
            var affix = Path.ChangeExtension(path, ".aff");
            Words = File.Exists(affix) ? WordList.CreateFromFiles(path, affix) : WordList.CreateFromFiles(path);
            Initialized = true;
        }

        public bool Contains(string word)
        {
            return Words.Check(word);
        }
    }
}

namespace NetSpell.SpellChecker
{
    using NetSpell.SpellChecker.Dictionary;

    public class SpellingEventArgs : EventArgs
    {
        public SpellingEventArgs(string word, int wordIndex, int textIndex)
        {
            Word = word;
            WordIndex = wordIndex;
            TextIndex = textIndex;
        }

        public string Word { get; }
        public int WordIndex { get; }
        public int TextIndex { get; }
    }

    public class ReplaceWordEventArgs : SpellingEventArgs
    {
        public ReplaceWordEventArgs(string replacementWord, SpellingEventArgs e) : base(e.Word, e.WordIndex, e.TextIndex)
        {
            ReplacementWord = replacementWord;
        }

        public string ReplacementWord { get; }
    }

    /// <summary>
    /// Checks a text word by word. SpellCheck goes on from the current word and stops at the
    /// first word that is neither in the dictionary nor ignored: it raises MisspelledWord there
    /// and returns false. A word marked to be replaced everywhere raises ReplacedWord instead.
    /// Reaching the end raises EndOfText and returns true.
    /// </summary>
    public class Spelling
    {
        public enum SuggestionEnum
        {
            PhoneticNearMiss,
            NearMiss
        }

        public delegate void MisspelledWordEventHandler(object sender, SpellingEventArgs e);
        public delegate void ReplacedWordEventHandler(object sender, ReplaceWordEventArgs e);
        public delegate void EndOfTextEventHandler(object sender, EventArgs e);

        public event MisspelledWordEventHandler MisspelledWord;
        public event ReplacedWordEventHandler ReplacedWord;
        public event EndOfTextEventHandler EndOfText;

        private static readonly Regex WordPattern = new Regex(@"\b[\p{L}\p{N}']+\b", RegexOptions.Compiled);

        private string _Text = string.Empty;
        private List<Match> WordMatches = new List<Match>();
        private readonly HashSet<string> IgnoreList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> ReplaceList = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public WordDictionary Dictionary { get; set; }
        public int MaxSuggestions { get; set; } = 25;
        public bool IgnoreWordsWithDigits { get; set; }
        public bool IgnoreAllCapsWords { get; set; } = true;
        public SuggestionEnum SuggestionMode { get; set; } = SuggestionEnum.PhoneticNearMiss;
        public ArrayList Suggestions { get; } = new ArrayList();
        public int WordIndex { get; set; }

        public string Text
        {
            get { return _Text; }
            set
            {
                _Text = value ?? string.Empty;
                WordMatches = WordPattern.Matches(_Text).Cast<Match>().ToList();
                WordIndex = 0;
            }
        }

        public int WordCount => WordMatches.Count;

        public string CurrentWord => WordIndex < WordMatches.Count ? WordMatches[WordIndex].Value : string.Empty;

        private void EnsureDictionary()
        {
            if (Dictionary == null)
            {
                throw new InvalidOperationException("Spelling has no Dictionary.");
            }
            if (!Dictionary.Initialized)
            {
                Dictionary.Initialize();
            }
        }

        private bool IsIgnored(string word)
        {
            if (IgnoreList.Contains(word)) return true;
            if (IgnoreWordsWithDigits && word.Any(char.IsDigit)) return true;
            if (IgnoreAllCapsWords && word.Length > 1 && word.All(c => !char.IsLetter(c) || char.IsUpper(c))) return true;
            return false;
        }

        public bool TestWord(string word)
        {
            EnsureDictionary();
            return IsIgnored(word) || Dictionary.Contains(word);
        }

        public bool SpellCheck()
        {
            EnsureDictionary();
            for (; WordIndex < WordMatches.Count; WordIndex++)
            {
                var match = WordMatches[WordIndex];
                var word = match.Value;
                var args = new SpellingEventArgs(word, WordIndex, match.Index);
                if (ReplaceList.TryGetValue(word, out var replacement))
                {
                    ReplacedWord?.Invoke(this, new ReplaceWordEventArgs(replacement, args));
                    return false;
                }
                if (TestWord(word))
                {
                    continue;
                }
                MisspelledWord?.Invoke(this, args);
                return false;
            }
            EndOfText?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Fills Suggestions with at most MaxSuggestions words for the current word.
        /// </summary>
        public void Suggest()
        {
            EnsureDictionary();
            Suggestions.Clear();
            var word = CurrentWord;
            if (word.Length == 0) return;
            var options = new QueryOptions { MaxSuggestions = MaxSuggestions };
            foreach (var suggestion in Dictionary.Words.Suggest(word, options).Take(MaxSuggestions))
            {
                Suggestions.Add(suggestion);
            }
        }

        /// <summary>
        /// Moves past the current word; a later occurrence of it is checked again.
        /// </summary>
        public void IgnoreWord()
        {
            if (WordIndex < WordMatches.Count) WordIndex++;
        }

        /// <summary>
        /// Ignores the current word from here on, and moves past it.
        /// </summary>
        public void IgnoreAllWord()
        {
            var word = CurrentWord;
            if (word.Length > 0) IgnoreList.Add(word);
            IgnoreWord();
        }

        /// <summary>
        /// Marks the current word to be replaced everywhere with the replacement, and moves past
        /// it.
        /// </summary>
        public void ReplaceAllWord(string replacement)
        {
            var word = CurrentWord;
            if (word.Length > 0) ReplaceList[word] = replacement;
            if (WordIndex < WordMatches.Count) WordIndex++;
        }
    }
}
