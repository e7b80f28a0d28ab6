/*
 * Splits keyword strings into tokens, where a quoted phrase stays as one token with its quotes
 * removed and everything else is split on spaces. The first overload turns one string into Keyword
 * objects all flagged true. The second merges the keywords of every non-null connection with the
 * current ones into a list without case-insensitive duplicates, and flags each entry by whether
 * the current string contains it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class KeywordsManager
    {
        
        /// <summary>
        /// For example, `web "db server" prod` gives "web", "db server" and "prod". A quote with no
        /// partner falls to the second alternative and is stripped, so `"abc` gives "abc". An empty
        /// string gives no keywords, and only spaces separate tokens.
        /// </summary>
        public static Keyword[] GetKeywords(string currentKeywords)
        {
            //select items between quotes or separated by spaces
            var test = Regex.Matches(currentKeywords, "[\\\"].+?[\\\"]|[^ ]+")
                .Cast<Match>()
                .Select((m) => { return m.Value.Replace("\"", string.Empty); })
                .ToArray();
            List<Keyword> keywords = new List<Keyword>();
            foreach (string t in test)
            {
                keywords.Add(new Keyword(t, true));
            }

            return keywords.ToArray();
        }
        public static SortableBindingList<Keyword> GetKeywords(string currentKeywords, Connection[] connections)
        {
            //select items between quotes or separated by spaces
            var current = Regex.Matches(currentKeywords, "[\\\"].+?[\\\"]|[^ ]+")
                .Cast<Match>()
                .Select((m) => { return m.Value.Replace("\"", string.Empty); })
                .ToArray();


            // Connection keywords come first in first-seen order, followed by any current keywords
            // not already present.
            List<string> keywordsList = new List<string>();
            SortableBindingList<Keyword> all = new SortableBindingList<Keyword>();
            foreach (var connection in connections)
            {
                if(connection == null)
                    continue;


                // Each connection's Keywords string is tokenized the same way and must not be
                // null, because Regex.Matches rejects null.
                var keywords = Regex.Matches(connection.MetaInformation.Keywords, "[\\\"].+?[\\\"]|[^ ]+")
                .Cast<Match>()
                .Select((m) => { return m.Value.Replace("\"", string.Empty); })
                .ToArray();

                foreach (string keyword in keywords)
                {
                    // Duplicates are detected ignoring case, and the first spelling seen is kept,
                    // so "Prod" followed by "prod" keeps "Prod".
                    if (!keywordsList.Contains(keyword, StringComparer.InvariantCultureIgnoreCase))
                    {
                        keywordsList.Add(keyword);
                    }
                }
            }

            foreach (string s in current)
            {
                if (!keywordsList.Contains(s, StringComparer.InvariantCultureIgnoreCase))
                {
                    keywordsList.Add(s);
                }
            }
            foreach (string s in keywordsList)
            {
                // This flag check is case-sensitive, unlike the check above. If a connection has
                // "Prod" and the current string has "prod", the single entry "Prod" is flagged
                // false.
                all.Add(new Keyword(s, current.Contains(s)));
            }
            

            return all;
        }
    }
}
