using System;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>
    /// A variable the user defined in the options: its name and value.
    /// </summary>
    [Serializable]
    public class OptionVariable
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
