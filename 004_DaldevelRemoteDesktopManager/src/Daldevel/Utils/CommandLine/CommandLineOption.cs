using System;
using System.Linq;

namespace Daldevel.Utils.CommandLine
{
    /// <summary>
    /// A switch of the command line, known under one or more names (without the leading / or -).
    /// A name ending with ':' takes its value in the same argument.
    /// </summary>
    public abstract class CommandLineOption
    {
        protected CommandLineOption(string[] switches)
        {
            Switches = switches;
        }

        /// <summary>
        /// True once the switch was given.
        /// </summary>
        public bool Found { get; set; }

        public string[] Switches { get; }

        public bool HasSwitch(string name)
        {
            return Switches.Any(value => string.Equals(value, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
