using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A variable that folders of some kinds give to the entries below them, named with the
    /// folder's prefix, e.g. NAME gives $COMPANY_NAME$ under a company folder.
    /// </summary>
    public class VariableDefinition
    {
        private readonly Func<Connection, string> getValue;
        private readonly VariableMode[] modes;

        public VariableDefinition(string name, Func<Connection, string> getValue, params VariableMode[] modes)
        {
            Name = name;
            this.getValue = getValue;
            this.modes = modes;
        }

        /// <summary>
        /// The name without prefix and without the $ delimiters.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The value the folder gives to the variable.
        /// </summary>
        public string GetValue(Connection folder)
        {
            return getValue(folder);
        }

        public bool IsSupportedMode(VariableMode mode)
        {
            return modes.Contains(mode);
        }
    }
}
