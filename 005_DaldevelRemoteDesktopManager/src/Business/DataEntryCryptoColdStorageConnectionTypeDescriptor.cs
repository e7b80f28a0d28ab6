/*
 * Describes the cryptocurrency-storage kind of data entry. It adds one clipboard action that
 * copies the public address held in DataEntry.CryptocurrencyStorage. The class defines no export
 * overrides, so exports use the base descriptor's behaviour.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using Properties = Daldevel.RemoteDesktopManager.Properties;
using Utils = Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryCryptoColdStorageConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public DataEntryCryptoColdStorageConnectionTypeDescriptor() :
            base(Properties.BusinessResources.DataEntryConnectionType_Cryptocurrency, DataEntryConnectionType.CryptocurrencyStorage, SvgNames.Bitcoin)
        {
            ClipboardCustomActionList.Add(new ConnectionCustomAction(Properties.UIResources.lblPublicAddress, SvgNames.Bitcoin, OnClipboardPublicAddressExecute, OnClipboardPublicAddressIsEnabled));

            IsGeneral = false;
        }

        private bool OnClipboardPublicAddressExecute(object sender, Connection connection)
        {
            // This reads CryptocurrencyStorage directly, so that object must exist whenever the
            // action runs.
            return CopyToClipboardCustomData(sender, connection, connection.DataEntry.CryptocurrencyStorage.PublicAddress);
        }

        private bool OnClipboardPublicAddressIsEnabled(object sender, Connection connection)
        {
            // The action is disabled for entries of another type or subtype, and for an empty
            // public address.
            if (connection.DataEntry.Find(ConnectionType, SubType) == null)
                return false;
            return !String.IsNullOrEmpty(connection.DataEntry.CryptocurrencyStorage.PublicAddress);
        }
    }
}
