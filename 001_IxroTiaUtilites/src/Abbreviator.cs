using System;
using System.Collections.Generic;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Caches one abbreviation per id, so each id's text is resolved and abbreviated only on its
    /// first request.
    /// </summary>
    public class Abbreviator
    {
        /// <summary>
        ///     Shortcut constructor calls the main constructor with the default AbbreviateText method.
        /// </summary>
        public Abbreviator(Func<int, string> textResolver) : this(textResolver, AbbreviateText)
        {
        }

        public Abbreviator(Func<int, string> textResolver, Func<string, string> textAbbreviator)
        {
            if (textResolver == null) throw new ArgumentNullException("textResolver");
            if (textAbbreviator == null) throw new ArgumentNullException("textAbbreviator");

            _textResolver = textResolver;
            _textAbbreviator = textAbbreviator;
        }

        private readonly IDictionary<int, Abbreviation> _abbreviations = new Dictionary<int, Abbreviation>();
        private readonly Func<int, string> _textResolver;
        private readonly Func<string, string> _textAbbreviator;

        public string Abbreviate(int id)
        {
            Abbreviation abbreviation;
            if (_abbreviations.TryGetValue(id, out abbreviation))
            {
                return abbreviation.Abbr;
            }

            var text = _textResolver(id);
            var abbr = _textAbbreviator(text);
            // Reached only on a cache miss, so Add never meets a duplicate id unless calls
            // overlap.
            _abbreviations.Add(id, new Abbreviation {Id = id, Text = text, Abbr = abbr});
            return abbr;
        }

        /// <summary>
        /// Returns the ordered map of enumeration values/abbreviation pairs.
        /// </summary>
        public IEnumerable<Abbreviation> Abbreviations { get { return _abbreviations.Values.OrderBy((x, y) => string.Compare(x.Abbr, y.Abbr, StringComparison.CurrentCultureIgnoreCase)); } }

        public class Abbreviation
        {
            public int Id { get; set; }
            public string Text { get; set; }
            public string Abbr { get; set; }
        }

        /// <summary>
        /// This method takes a string like "Wait For Turn Exit" and converts it to 
        /// "WFTE" by taking the first letter of each word in the string and join it back
        /// together.  If there is only one word--such as "Bubbles"--the first letter is 
        /// taken, e.g.: "B"
        /// </summary>
        public static string AbbreviateText(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;

            // Clean trailing stuff.
            int index;
            // Only text before the first CRLF counts. A lone "\n" is not cut.
            if ((index = text.IndexOf("\r\n", StringComparison.Ordinal)) != -1)
            text = text.Substring(0, index);

            // Grab the parenthetical if within the length prescribed
            int endIndex;
            // A parenthetical of 1 to 4 characters wins over the initials: "Left Turn (LT)" gives
            // "LT". An empty "()" or one of 5 or more characters falls through to the initials.
            if ((index = text.IndexOf('(')) != -1 && (endIndex = text.IndexOf(')', index)) != -1 && endIndex > index + 1 && endIndex - index - 1 < 5)
            {
                // Returned as written, without the upper-casing that the initials get.
                text = text.Substring(index + 1, endIndex - index - 1);
            }
            else
            {
                // Initialize.
                text = text.Replace('\\', ' ').Replace('/', ' ');
                var words = text.Split(' ');

                for (index = 0; index < words.Length; ++index)
                {
                    var word = words[index];
                    // Empty entries from doubled spaces stay empty and add nothing to the join.
                    if (word.Length <= 0) continue;
                    // "and"/"or" are dropped in any case, so "Salt And Pepper" gives "SP".
                    if (word.ToLower() == "and" || word.ToLower() == "or")
                        word = string.Empty;
                    else
                        word = word.Substring(0, 1);

                    words[index] = word;
                }

                // Slashes were turned into spaces above, so "Wait/For Turn" gives "WFT".
                text = string.Join(string.Empty, words).ToUpper();
            }

            return text;
        }
    }
}
