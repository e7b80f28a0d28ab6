using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace RemoteDesktopManager.AddOn.WindowsExplorerAddOn
{
    /// <summary>
    /// The settings of a file explorer entry, kept as XML in the entry's add-on properties: the
    /// folder, whether it is on a remote host, and the credentials for that host.
    /// </summary>
    [Serializable]
    public class WindowsExplorerConfiguration
    {
        public bool CloseSessionIfCannotNavigate { get; set; }

        public string Domain { get; set; }

        public string Folder { get; set; }

        public bool HideNavigationPane { get; set; }

        public string Host { get; set; }

        public string Password { get; set; }

        public bool RunAsAdmin { get; set; }

        public bool ShowHiddenFiles { get; set; }

        public string UserName { get; set; }

        public bool UseRemote { get; set; }

        public string ViewStyle { get; set; }

        /// <summary>
        /// Empty or unreadable properties give the default settings.
        /// </summary>
        public static WindowsExplorerConfiguration FromXml(string xml)
        {
            return SerializationManager.LoadObjectFromString<WindowsExplorerConfiguration>(xml, true) ?? new WindowsExplorerConfiguration();
        }

        public string ToXml()
        {
            return SerializationManager.SaveObjectToString(this);
        }
    }
}
