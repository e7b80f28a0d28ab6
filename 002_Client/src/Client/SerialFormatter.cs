/*
 * Removes dashes, inserts a dash after every fifth character, and converts the result to upper
 * case.
 */
using System;

namespace Client
{
    public static class SerialFormatter
    {
        public static string FormatSerial(string original)
        {
            var fullLength = 25;
            var splitAt = 5;

            var serial = original.Replace("-", string.Empty);
            var formatted = string.Empty;
            for (var i = 0; i < serial.Length; i++)
            {
                formatted += serial[i].ToString();
                // Index 24 is skipped, so a 25-character serial has no trailing dash; a
                // 10-character one gives ABCDE-FGHIJ-.
                if (i != 0 && i != fullLength - 1 && (i + 1) % splitAt == 0)
                {
                    formatted += "-";
                }
            }
            return formatted.ToUpper();
        }
    }
}
