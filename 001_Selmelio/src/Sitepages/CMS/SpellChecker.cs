/*
 * Spell-checks a block of text against a dictionary loaded from the core module's dictionary
 * folder, and returns a DICT that maps each flagged word to its suggestions. The constructor
 * stores the text and wires the NetSpell event handlers. spellcheck then drives the checker while
 * those handlers fill the shared _DATA["words"] table.
 */
using NetSpell.SpellChecker.Dictionary;
using Selmelio.Core;
using System;

namespace Selmelio.Sitepages.CMS
{
    public class SpellChecker
    {
        private iWebsite WEBSITE;
        private string _METHOD;
        private string _TEXT;
        private DICT _DATA;
        private WordDictionary Dictionary;
        private NetSpell.SpellChecker.Spelling Spelling;

        public SpellChecker(iWebsite fWebsite, string fMethod, string fText)
        {
            WEBSITE = fWebsite;
            _METHOD = fMethod;
            _TEXT   = fText;
            Initialize();
        }

        private void Initialize()
        {
            Dictionary = new NetSpell.SpellChecker.Dictionary.WordDictionary();
            Dictionary.DictionaryFolder = WEBSITE.FILESYSTEM.EnsureLocalPath(Config.ModuleFolder("core") + "/dictionary");
            // The folder must be set before Initialize, which loads the dictionary from it.
            Dictionary.Initialize();

            Spelling = new NetSpell.SpellChecker.Spelling();
            Spelling.Dictionary = Dictionary;
            // At most three suggestions are stored per flagged occurrence.
            Spelling.MaxSuggestions = 3;
            Spelling.IgnoreWordsWithDigits = true;
            Spelling.SuggestionMode = NetSpell.SpellChecker.Spelling.SuggestionEnum.PhoneticNearMiss;

            Spelling.MisspelledWord += new NetSpell.SpellChecker.Spelling.MisspelledWordEventHandler(spellcheck_MisspelledWord);
            Spelling.ReplacedWord   += new NetSpell.SpellChecker.Spelling.ReplacedWordEventHandler(spellcheck_ReplacedWord);
            Spelling.EndOfText      += new NetSpell.SpellChecker.Spelling.EndOfTextEventHandler(spellcheck_EndOfText);

            // The text is assigned only after the handlers are attached, so no event fires before
            // they exist.
            Spelling.Text = _TEXT;

            _DATA = new DICT();
            // Each entry under "words" is keyed by the flagged word, and its value is a DICT of
            // suggestions.
            _DATA["words"] = new DICT();
        }

        public DICT spellcheck()
        {
            _spellcheck();
            return _DATA;
        }

        private void _spellcheck()
        {
            // SpellCheck is called repeatedly until it returns true. Each call that stops on a
            // word raises an event handled below, and that handler ignores the word so the next
            // call moves on.
            while (!Spelling.SpellCheck()) { }
        }



        private void spellcheck_MisspelledWord(object sender, NetSpell.SpellChecker.SpellingEventArgs args)
        {
            string lineSpell = args.Word;
            // A word flagged again reuses its entry, so new suggestions are appended after the
            // existing ones.
            if (((dynamic)_DATA["words"]).Exists(lineSpell) == false) ((dynamic)_DATA["words"])[lineSpell] = (DICT)new DICT(true);
            Spelling.Suggest();
            System.Collections.ArrayList suggests = Spelling.Suggestions;
            foreach (string lineSuggestion in suggests)
            {
                // The key is the entry's current Count as a string. This gives successive keys
                // such as "0", "1" and "2" when Count reports the entries already held.
                string position = ((dynamic)_DATA["words"])[lineSpell].Count().ToString();
                ((dynamic)_DATA["words"])[lineSpell][position] = lineSuggestion;
            }
            // Ignoring the word before resuming stops the checker from raising the same word
            // again; the loop in _spellcheck then resumes the check.
            Spelling.IgnoreWord();
        }

        private void spellcheck_ReplacedWord(object sender, NetSpell.SpellChecker.ReplaceWordEventArgs args)
        {
            string lineSpell = args.Word;
            if (((dynamic)_DATA["words"]).Exists(lineSpell) == false) ((dynamic)_DATA["words"])[lineSpell] = (DICT)new DICT(true);
            string position = ((dynamic)_DATA["words"])[lineSpell].Count().ToString();
            ((dynamic)_DATA["words"])[lineSpell][position] = args.ReplacementWord;
            Spelling.IgnoreWord();
        }

        private void spellcheck_EndOfText(object sender, EventArgs args)
        {
            
        }
    }
}
