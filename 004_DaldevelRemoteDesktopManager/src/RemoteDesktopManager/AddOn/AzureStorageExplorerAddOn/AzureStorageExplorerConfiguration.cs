using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace RemoteDesktopManager.AddOn.AzureStorageExplorerAddOn
{
    /// <summary>
    /// The settings of an Azure Storage Explorer entry, kept as XML in the entry's add-on
    /// properties: the storage account and container, and how the files are shown.
    /// </summary>
    [Serializable]
    public class AzureStorageExplorerConfiguration
    {
        public string AccountName { get; set; }

        public string AccountSharedKey { get; set; }

        public string Container { get; set; }

        public bool ForceNodeRefresh { get; set; }

        public string LocalPath { get; set; }

        public bool ShowFilesInTreeView { get; set; }

        public bool ShowLocalFiles { get; set; }

        public bool UseDevelopmentStorage { get; set; }

        public bool UseSSL { get; set; }

        /// <summary>
        /// Empty or unreadable properties give the default settings.
        /// </summary>
        public static AzureStorageExplorerConfiguration FromXml(string xml)
        {
            return SerializationManager.LoadObjectFromString<AzureStorageExplorerConfiguration>(xml, true) ?? new AzureStorageExplorerConfiguration();
        }
    }
}
