/*
 * One interface language: its code (e.g. "en-US"), name, revision and words. GetText looks a word
 * up by its name, ignoring case, and answers the name itself when the language lacks the word.
 */
using System;
using System.Collections.Generic;

namespace Garveno.Client.Models
{
    public class Language
    {
        private List<LanguageWord> words = new List<LanguageWord>();
        private Dictionary<string, string> index;

        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public int Revision { get; set; }

        public List<LanguageWord> Words
        {
            get => this.words;
            set { this.words = value ?? new List<LanguageWord>(); this.index = null; }
        }

        public string GetText(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            if (this.index == null || this.index.Count != this.words.Count)
            {
                var index = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var word in this.words)
                {
                    if (!string.IsNullOrEmpty(word?.Name))
                        index[word.Name] = word.Text;
                }
                this.index = index;
            }
            return this.index.TryGetValue(name, out var text) && !string.IsNullOrEmpty(text) ? text : name;
        }

        public string GetTextWithEllipsis(string name)
        {
            return this.GetText(name) + "...";
        }

        /// <summary>
        /// Looks up the format text as a word, then fills it in, e.g. "Pack {0} products?" with 3.
        /// </summary>
        public string Format(string format, params object[] args)
        {
            return string.Format(this.GetText(format), args);
        }

        public override string ToString() => this.Name ?? this.Code;
    }
}
