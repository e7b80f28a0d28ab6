using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Builds the argument line of a process: the values in the order added, separated by spaces.
    /// </summary>
    public class ProcessArgumentBuilder
    {
        private readonly List<string> values = new List<string>();

        public void AddValue(string value)
        {
            values.Add(value);
        }

        /// <summary>
        /// The value between double quotes, so that spaces stay in one argument.
        /// </summary>
        public static string QuoteString(string value)
        {
            return "\"" + value + "\"";
        }

        public override string ToString()
        {
            return string.Join(" ", values);
        }
    }
}
