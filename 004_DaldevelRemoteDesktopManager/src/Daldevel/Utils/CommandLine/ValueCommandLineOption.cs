using System.Collections.Generic;

namespace Daldevel.Utils.CommandLine
{
    /// <summary>
    /// A switch followed by a value (/name:value, /name=value or /name value); every time it is
    /// given adds a value.
    /// </summary>
    public class ValueCommandLineOption : CommandLineOption
    {
        private readonly List<string> values = new List<string>();

        public ValueCommandLineOption(string[] switches) : base(switches)
        {
        }

        public string[] Values => values.ToArray();

        public void AddValue(string value)
        {
            values.Add(value);
            Found = true;
        }
    }
}
