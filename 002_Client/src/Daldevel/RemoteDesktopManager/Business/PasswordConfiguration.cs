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
    }
}
