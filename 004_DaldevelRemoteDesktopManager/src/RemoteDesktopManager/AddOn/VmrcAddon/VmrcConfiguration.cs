using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;

namespace RemoteDesktopManager.AddOn.VmrcAddon
{
    /// <summary>
    /// The settings of a VMware Remote Console entry, kept as XML in the entry's add-on
    /// properties: the host and its credentials, the console used and the virtual machine (by ID
    /// or by name, possibly asked when opening).
    /// </summary>
    [Serializable]
    public class VmrcConfiguration
    {
        public bool AuthPassthrough { get; set; }

        public string Domain { get; set; }

        public bool Fullsreen { get; set; }

        public string Hostname { get; set; }

        public string Password { get; set; }

        public bool PromptForVMName { get; set; }

        public string UserName { get; set; }

        public bool UseVMPlayer { get; set; }

        public string VMid { get; set; }

        public string VMName { get; set; }

        public string VMPathAndFile { get; set; }

        public VMWareConsoleType VMWareConsole { get; set; }

        /// <summary>
        /// Empty or unreadable properties give the default settings.
        /// </summary>
        public static VmrcConfiguration FromXml(string xml)
        {
            return SerializationManager.LoadObjectFromString<VmrcConfiguration>(xml, true) ?? new VmrcConfiguration();
        }

        public string ToXml()
        {
            return SerializationManager.SaveObjectToString(this);
        }
    }
}
