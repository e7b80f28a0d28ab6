using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// The settings of a NoMachine entry, kept as XML in the entry's add-on properties: the
    /// profile file (or its content) and the credentials.
    /// </summary>
    [Serializable]
    public class NoMachineConfiguration
    {
        public string Password { get; set; }

        public string Profile { get; set; }

        public byte[] ProfileData { get; set; }

        public string Username { get; set; }

        /// <summary>
        /// Empty or unreadable properties give the default settings.
        /// </summary>
        public static NoMachineConfiguration FromXml(string xml)
        {
            return SerializationManager.LoadObjectFromString<NoMachineConfiguration>(xml, true) ?? new NoMachineConfiguration();
        }

        public string ToXml()
        {
            return SerializationManager.SaveObjectToString(this);
        }
    }
}
