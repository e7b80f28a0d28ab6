using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Makes passwords from a generator configuration, with a cryptographic random source:
    /// - the character modes (default, advanced, custom, server password change) draw from the
    ///   included kinds of characters, each kind at least its minimum, none of the excluded ones;
    /// - Pattern replaces each placeholder of the pattern (d digit, l lower case, u upper case,
    ///   a lower case or digit, A letter or digit, s symbol; \ keeps the next character as it is;
    ///   any other character stays), shuffled when asked;
    /// - Pronounceable and Readable join syllables of a consonant and a vowel, with the numbers
    ///   and symbols asked for.
    /// </summary>
    public static class PasswordGeneratorHelper
    {
        private const string LOWER = "abcdefghijklmnopqrstuvwxyz";
        private const string UPPER = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string DIGITS = "0123456789";
        private const string SPECIAL = "!\"#$%&'*+,./:;=?@\\^`|~";
        private const string HIGH_ANSI = "¡¢£¤¥¦§¨©ª«¬®¯°±²³´µ¶·¸¹º»¼½¾¿ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖ×ØÙÚÛÜÝÞßàáâãäåæçèéêëìíîïðñòóôõö÷øùúûüýþÿ";
        private const string BRACKETS = "()[]{}<>";
        private const string CONSONANTS = "bcdfghjklmnprstvwxz";
        private const string VOWELS = "aeiouy";
        private const string XML_ESCAPED = "&<>'\"";
        private const int DEFAULT_LENGTH = 12;

        private static readonly string[] NatoAlphabet =
        {
            "alfa", "bravo", "charlie", "delta", "echo", "foxtrot", "golf", "hotel", "india", "juliett", "kilo", "lima", "mike",
            "november", "oscar", "papa", "quebec", "romeo", "sierra", "tango", "uniform", "victor", "whiskey", "x-ray", "yankee", "zulu"
        };

        private static readonly string[] DigitNames = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };

        private static readonly Dictionary<char, string> SymbolNames = new Dictionary<char, string>
        {
            { '!', "exclamation mark" }, { '"', "quotation mark" }, { '#', "hash" }, { '$', "dollar" }, { '%', "percent" },
            { '&', "ampersand" }, { '\'', "apostrophe" }, { '(', "left parenthesis" }, { ')', "right parenthesis" },
            { '*', "asterisk" }, { '+', "plus" }, { ',', "comma" }, { '-', "minus" }, { '.', "period" }, { '/', "slash" },
            { ':', "colon" }, { ';', "semicolon" }, { '<', "less than" }, { '=', "equals" }, { '>', "greater than" },
            { '?', "question mark" }, { '@', "at" }, { '[', "left bracket" }, { '\\', "backslash" }, { ']', "right bracket" },
            { '^', "caret" }, { '_', "underscore" }, { '`', "grave accent" }, { '{', "left brace" }, { '|', "vertical bar" },
            { '}', "right brace" }, { '~', "tilde" }, { ' ', "space" }
        };

        public static string Generate(PasswordConfiguration configuration)
        {
            switch (configuration.Mode)
            {
                case PasswordGeneratorMode.Pattern:
                    return GenerateFromPattern(configuration);
                case PasswordGeneratorMode.Pronounceable:
                case PasswordGeneratorMode.Readable:
                    return GeneratePronounceable(configuration);
                default:
                    return GenerateFromCharacters(configuration);
            }
        }

        /// <summary>
        /// One word a character ("alfa", "BRAVO" for an upper case B, "seven", "percent"), joined
        /// with spaces; false when a character has no name.
        /// </summary>
        public static bool GetPhoneticRepresentationOfString(string value, out string representation)
        {
            var words = new List<string>();
            foreach (var c in value ?? string.Empty)
            {
                if (c >= 'a' && c <= 'z')
                {
                    words.Add(NatoAlphabet[c - 'a']);
                }
                else if (c >= 'A' && c <= 'Z')
                {
                    words.Add(NatoAlphabet[c - 'A'].ToUpperInvariant());
                }
                else if (c >= '0' && c <= '9')
                {
                    words.Add(DigitNames[c - '0']);
                }
                else if (SymbolNames.TryGetValue(c, out var name))
                {
                    words.Add(name);
                }
                else
                {
                    representation = null;
                    return false;
                }
            }

            representation = string.Join(" ", words);
            return true;
        }

        /// <summary>
        /// Makes the configuration give passwords that meet the complexity: its length at least
        /// the minimum length, each kind of character the complexity asks for included with its
        /// minimum.
        /// </summary>
        public static void SetSpecifiedSettings(PasswordComplexity complexity, PasswordConfiguration configuration)
        {
            if (complexity == null || configuration == null)
            {
                return;
            }

            configuration.Complexity = complexity.Clone();
            configuration.IncludeLowerCase = true;
            configuration.IncludeUpperCase = configuration.IncludeUpperCase || complexity.MinimumUpperCaseCount > 0;
            configuration.IncludeDigits = configuration.IncludeDigits || complexity.MinimumNumericCount > 0;
            configuration.IncludeSpecialChar = configuration.IncludeSpecialChar || complexity.MinimumSymbolCount > 0;
            configuration.LowerCaseMin = complexity.MinimumLowerCaseCount;
            configuration.UpperCaseMin = complexity.MinimumUpperCaseCount;
            configuration.DigitsMin = complexity.MinimumNumericCount;
            configuration.SpecialCharMin = complexity.MinimumSymbolCount;
            configuration.Length = Math.Max(Math.Max(configuration.Length, DEFAULT_LENGTH), Math.Max(complexity.MinimumLengthCount, configuration.RequiredChars));
        }

        private static string GenerateFromCharacters(PasswordConfiguration configuration)
        {
            var excluded = (configuration.ExcludeCharacters ?? string.Empty) + (configuration.CustomExcludeCharacters ?? string.Empty) + (configuration.XmlCompliant ? XML_ESCAPED : string.Empty);
            var kinds = new List<(string characters, int minimum)>();
            void AddKind(bool included, string characters, int minimum)
            {
                var allowed = new string(characters.Where(c => excluded.IndexOf(c) < 0).ToArray());
                if (included && allowed.Length > 0)
                {
                    kinds.Add((allowed, minimum));
                }
            }

            AddKind(configuration.IncludeLowerCase, LOWER, configuration.LowerCaseMin);
            AddKind(configuration.IncludeUpperCase, UPPER, configuration.UpperCaseMin);
            AddKind(configuration.IncludeDigits, DIGITS, configuration.DigitsMin);
            AddKind(configuration.IncludeSpecialChar, SPECIAL, configuration.SpecialCharMin);
            AddKind(configuration.IncludeHighAnsi, HIGH_ANSI, configuration.HighAnsiMin);
            AddKind(configuration.IncludeMinus, "-", configuration.MinusMin);
            AddKind(configuration.IncludeUnderline, "_", configuration.UnderlineMin);
            AddKind(configuration.IncludeSpace, " ", configuration.SpaceMin);
            AddKind(configuration.IncludeBrackets, BRACKETS, configuration.BracketsMin);
            AddKind(!string.IsNullOrEmpty(configuration.CustomCharacters), configuration.CustomCharacters ?? string.Empty, configuration.CustomCharactersMin);

            if (kinds.Count == 0)
            {
                // Nothing included: lower case letters and digits.
                kinds.Add((LOWER, 0));
                kinds.Add((DIGITS, 0));
            }

            var length = configuration.Length > 0 ? configuration.Length : DEFAULT_LENGTH;
            var password = new List<char>();
            foreach (var kind in kinds)
            {
                for (var i = 0; i < kind.minimum && password.Count < length; i++)
                {
                    password.Add(Pick(kind.characters));
                }
            }

            var all = string.Concat(kinds.Select(kind => kind.characters));
            while (password.Count < length)
            {
                password.Add(Pick(all));
            }

            return new string(Shuffle(password));
        }

        private static string GenerateFromPattern(PasswordConfiguration configuration)
        {
            var pattern = configuration.Pattern ?? string.Empty;
            var password = new List<char>();
            for (var i = 0; i < pattern.Length; i++)
            {
                var c = pattern[i];
                switch (c)
                {
                    case 'd': password.Add(Pick(DIGITS)); break;
                    case 'l': password.Add(Pick(LOWER)); break;
                    case 'u': password.Add(Pick(UPPER)); break;
                    case 'a': password.Add(Pick(LOWER + DIGITS)); break;
                    case 'A': password.Add(Pick(LOWER + UPPER + DIGITS)); break;
                    case 's': password.Add(Pick(SPECIAL)); break;
                    case '\\':
                        if (i + 1 < pattern.Length)
                        {
                            password.Add(pattern[++i]);
                        }
                        break;
                    default: password.Add(c); break;
                }
            }

            return new string(configuration.PatternShuffleCharacters ? Shuffle(password) : password.ToArray());
        }

        /// <summary>
        /// Readable: Syllables syllables, the first letter of each in upper case, then the numbers
        /// and symbols asked for. Pronounceable: syllables up to the length, in mixed case, with
        /// digits (when included) and the extra characters put in place of some letters.
        /// </summary>
        private static string GeneratePronounceable(PasswordConfiguration configuration)
        {
            var length = configuration.Length > 0 ? configuration.Length : DEFAULT_LENGTH;
            var readable = configuration.Mode == PasswordGeneratorMode.Readable;
            var syllables = readable && configuration.Syllables > 0 ? configuration.Syllables : int.MaxValue;
            var password = new StringBuilder();
            for (var i = 0; i < syllables && (readable || password.Length < length); i++)
            {
                password.Append(char.ToUpperInvariant(Pick(CONSONANTS)));
                password.Append(Pick(VOWELS));
                if (!configuration.MorePronounceable && Next(2) == 0)
                {
                    password.Append(Pick(CONSONANTS));
                }
            }

            if (!readable)
            {
                // PronounceableCaseMode.AllMixedCaseNumbersAndSymbols
                var letters = password.ToString(0, length).ToLowerInvariant().ToCharArray();
                for (var i = 0; i < letters.Length; i++)
                {
                    if (Next(2) == 0)
                    {
                        letters[i] = char.ToUpperInvariant(letters[i]);
                    }
                }

                var extras = (configuration.IncludeDigits ? DIGITS : string.Empty) + (configuration.CustomCharacters ?? string.Empty);
                for (var i = 0; extras.Length > 0 && i < Math.Max(1, length / 4); i++)
                {
                    letters[Next(length)] = Pick(extras);
                }

                return new string(letters);
            }

            for (var i = 0; i < configuration.Numerics; i++)
            {
                password.Append(Pick(DIGITS));
            }

            for (var i = 0; i < configuration.Symbols; i++)
            {
                password.Append(Pick(SPECIAL));
            }

            return password.ToString();
        }

        private static char Pick(string characters)
        {
            return characters[Next(characters.Length)];
        }

        private static char[] Shuffle(List<char> characters)
        {
            var shuffled = characters.ToArray();
            for (var i = shuffled.Length - 1; i > 0; i--)
            {
                var j = Next(i + 1);
                var swap = shuffled[i];
                shuffled[i] = shuffled[j];
                shuffled[j] = swap;
            }

            return shuffled;
        }

        private static int Next(int maxValue)
        {
            var bytes = new byte[4];
            using (var generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(bytes);
            }

            return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)maxValue);
        }
    }
}
