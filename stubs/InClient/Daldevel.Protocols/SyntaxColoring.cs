// Stands in for the keyword colouring of the Daldevel.Protocols terminal (not available).
using System.Collections.Generic;

namespace Daldevel.Protocols
{
    /// <summary>
    /// The keywords the terminal colours (the colours are the option's colour values).
    /// </summary>
    public class SyntaxColoring
    {
        public List<Item> Items { get; } = new List<Item>();

        public class Item
        {
            public Item(string keyword, int foreground, int background, bool completeWord, bool caseSensitive, bool underlined, bool regex)
            {
                Keyword = keyword;
                Foreground = foreground;
                Background = background;
                CompleteWord = completeWord;
                CaseSensitive = caseSensitive;
                Underlined = underlined;
                Regex = regex;
            }

            public int Background { get; }

            public bool CaseSensitive { get; }

            public bool CompleteWord { get; }

            public int Foreground { get; }

            public string Keyword { get; }

            public bool Regex { get; }

            public bool Underlined { get; }
        }
    }
}
