using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.Utils.CommandLine
{
    /// <summary>
    /// Reads the command line against the registered switches. Arguments start with / or -; a
    /// value comes after ':' or '=' in the same argument, or as the next argument.
    /// </summary>
    public class CommandLineManager
    {
        private readonly List<CommandLineOption> options = new List<CommandLineOption>();

        /// <summary>
        /// The help text of the command line.
        /// </summary>
        public string DefaultMessage { get; set; }

        public CommandLineOption GetCommandLineOptionBySwitch(string name)
        {
            return options.FirstOrDefault(option => option.HasSwitch(name));
        }

        /// <summary>
        /// Returns false when an argument is not a known switch or a value is missing.
        /// </summary>
        public bool Process(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string argument = args[i];
                if (argument.Length < 2 || (argument[0] != '/' && argument[0] != '-'))
                {
                    return false;
                }

                argument = argument.Substring(1);

                int separator = argument.IndexOfAny(new[] { ':', '=' });
                string name = separator < 0 ? argument : argument.Substring(0, separator);
                string value = separator < 0 ? null : argument.Substring(separator + 1);

                CommandLineOption option = GetCommandLineOptionBySwitch(name) ?? GetCommandLineOptionBySwitch(name + ":");
                if (option == null)
                {
                    return false;
                }

                if (option is ValueCommandLineOption valueOption)
                {
                    if (value == null)
                    {
                        if (i + 1 >= args.Length)
                        {
                            return false;
                        }

                        value = args[++i];
                    }

                    valueOption.AddValue(value);
                }
                else
                {
                    option.Found = true;
                }
            }

            return true;
        }

        public void RegisterCommandLineSwitch(CommandLineOption option)
        {
            options.Add(option);
        }

        /// <summary>
        /// Forgets the registered switches and what was read.
        /// </summary>
        public void Reset()
        {
            options.Clear();
        }
    }
}
