/*
 * Describes the blob storage connection type. The base constructor receives its display name, type
 * value and icon, and the constructor marks the type as embeddable and files it under online
 * storage.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class AzureBlobStorageConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public AzureBlobStorageConnectionTypeDescriptor() :
            base(BusinessResources.ConnectionType_AzureBlobStorage, ConnectionType.AzureBlobStorage, SvgNames.AzureBlobStorage)
        {
            SupportEmbedded = true;
            ConnectionCategory = ConnectionCategory.OnlineStorage;
        }

        /// <summary>
        /// Upper-case search keywords. A new array is built on each read, so changing one result
        /// does not affect the next.
        /// </summary>
        public override String[] Keywords
        {
            get
            {
                return new [] { "AZURE", "BLOB", "STORAGE" };
            }
        }
    }
}
