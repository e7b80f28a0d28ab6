/*
 * Edits the private key of a cryptocurrency cold-storage data entry through a single password
 * field with a reveal button. The constructor loads the key from the connection's
 * CryptocurrencyStorage. Save writes it back only after it passes the wallet-import-format check.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
	[EditorForTypeDescriptor(typeof(DataEntryCryptoColdStorageConnectionTypeDescriptor))]
	public class CryptoDataEntrySettingsView : BaseConnectionSettingsView
	{
		#region Fields

		private readonly PasswordEntry txtWalletCode;
		private readonly Connection dataEntryConnection;

		#endregion

		public CryptoDataEntrySettingsView(Connection dataEntryConnection) : this(dataEntryConnection, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/DataEntrySettings/CryptoDataEntrySettingsView.cs")) { }
		private CryptoDataEntrySettingsView(Connection dataEntryConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.dataEntryConnection = dataEntryConnection;

			new Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibility"));

			// The entry is linked to the butVisibility button set up just above, and starts with
			// the stored private key.
			txtWalletCode = new PasswordEntry(builder.GetRawOwnedObject("txtWalletCode"), builder.GetObject("butVisibility") as Button)
			{TouchConnection = this.dataEntryConnection};
			txtWalletCode.Password = dataEntryConnection.DataEntry.CryptocurrencyStorage.PrivateKey;
		}

		public override bool Save()
		{
			// A key that fails the WIF check shows an error and returns false before the
			// assignment below, leaving the stored key unchanged.
			if (!CryptocurrencyManager.IsWIFKey(txtWalletCode.Password))
			{
				UIManager.ShowErrorMessage(MsgResources.PrivateKeyMustBeInWalletImportFormat);
				return false;
			}

			dataEntryConnection.DataEntry.CryptocurrencyStorage.PrivateKey = txtWalletCode.Password;

			return true;
		}
	}
}
