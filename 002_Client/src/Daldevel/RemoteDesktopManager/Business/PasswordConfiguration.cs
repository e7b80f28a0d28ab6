using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of the password generator, kept in the options (PasswordGenerator and
    /// PasswordConfigurationTemplates) and in the data source's password templates. Mode picks
    /// which of the groups below the generator reads.
    /// </summary>
    public class PasswordConfiguration
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public PasswordGeneratorMode Mode { get; set; }

        public int Length { get; set; }

        public PasswordComplexity Complexity { get; set; }

        public bool IncludeLowerCase { get; set; }

        public bool IncludeUpperCase { get; set; }

        public bool IncludeDigits { get; set; }

        public bool IncludeSpecialChar { get; set; }

        public bool IncludeHighAnsi { get; set; }

        public bool IncludeMinus { get; set; }

        public bool IncludeUnderline { get; set; }

        public bool IncludeSpace { get; set; }

        public bool IncludeBrackets { get; set; }

        public int LowerCaseMin { get; set; }

        public int UpperCaseMin { get; set; }

        public int DigitsMin { get; set; }

        public int SpecialCharMin { get; set; }

        public int HighAnsiMin { get; set; }

        public int MinusMin { get; set; }

        public int UnderlineMin { get; set; }

        public int SpaceMin { get; set; }

        public int BracketsMin { get; set; }

        public string CustomCharacters { get; set; }

        public int CustomCharactersMin { get; set; }

        public string ExcludeCharacters { get; set; }

        public string CustomExcludeCharacters { get; set; }

        /// <summary>
        /// Leaves out the characters that XML escapes (&amp; &lt; &gt; ' ").
        /// </summary>
        public bool XmlCompliant { get; set; }

        public PronounceableCaseMode PronounceableCaseMode { get; set; }

        public bool MorePronounceable { get; set; }

        public string Pattern { get; set; }

        public bool PatternShuffleCharacters { get; set; }

        public int Syllables { get; set; }

        public int Numerics { get; set; }

        public int Symbols { get; set; }

        /// <summary>
        /// Set on the templates kept in the data source settings rather than in the options.
        /// </summary>
        public bool IsShared { get; set; }

        /// <summary>
        /// The patterns used last, newest first.
        /// </summary>
        public string[] MRUPatternArray { get; set; } = new string[0];

        /// <summary>
        /// The number of characters the minimums ask for; the password must be at least that long.
        /// Unchecked groups have a minimum of 0.
        /// </summary>
        public int RequiredChars => this.LowerCaseMin + this.UpperCaseMin + this.DigitsMin + this.SpecialCharMin + this.HighAnsiMin
            + this.MinusMin + this.UnderlineMin + this.SpaceMin + this.BracketsMin + this.CustomCharactersMin;

        /// <summary>
        /// Moves the pattern to the front of the recent patterns, keeping at most
        /// MRUPasswordPatternMaxItem of them.
        /// </summary>
        public void AddMRUPattern(string pattern)
        {
            var patterns = new List<string> { pattern };
            patterns.AddRange(this.MRUPatternArray.Where(mruPattern => mruPattern != pattern));
            this.MRUPatternArray = patterns.Take(OptionManager.Options.MRUPasswordPatternMaxItem).ToArray();
        }

        /// <summary>
        /// The same minimums as a password complexity, under this template's ID and name.
        /// </summary>
        public PasswordComplexity ToComplexity()
        {
            return new PasswordComplexity
            {
                ID = this.ID,
                Name = this.Name,
                MinimumLengthCount = this.Length,
                MinimumLowerCaseCount = this.LowerCaseMin,
                MinimumUpperCaseCount = this.UpperCaseMin,
                MinimumNumericCount = this.DigitsMin,
                MinimumSymbolCount = this.SpecialCharMin
            };
        }
    }
}
