/*
 * Retypes the legacy wallet data entry of a credential entry to a specific wallet kind, chosen
 * from the entry's WalletType.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers.Migrate
{
    public class MigrateWalletAction: MigrateConnectionAction
    {
        public override bool Migrate(Connection connection)
        {
            if (connection.ConnectionType != ConnectionType.CredentialEntry ||
                !connection.DataEntry.HasType(DataEntryConnectionType.Wallet)) return false;

            var dataEntry = connection.DataEntry.Find(DataEntryConnectionType.Wallet);

            // A null result from Find also reports no change.
            if (dataEntry == null) return false;

            // Wallet types other than Db2, Database and VM leave the entry's type as it is, yet
            // the method still returns true.
            switch (connection.DataEntry.WalletType)
            {
                case DataEntryWalletType.Db2:
                    dataEntry.DataEntryConnectionType = DataEntryConnectionType.WalletDatabaseServer;
                    break;
                case DataEntryWalletType.Database:
                    dataEntry.DataEntryConnectionType = DataEntryConnectionType.WalletDatabase;
                    break;
                case DataEntryWalletType.VM:
                    dataEntry.DataEntryConnectionType = DataEntryConnectionType.WalletVirtualMachine;
                    break;
            }

            return true;
        }
    }
}
