/*
 * Edits one secret number of a wallet-style data entry through a single password entry; the number
 * is a driver license, membership or social security number. The constructor picks the label text
 * and the value shown from the entry's common type. Save writes the password back to the property
 * for that same type.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Gtk;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Label = Gtk.Label;

namespace Client.Views.Connections.DataEntrySettings
{
	[EditorForTypeDescriptor(typeof(DataEntryDriverLicenseConnectionTypeDescriptor))]
	[EditorForTypeDescriptor(typeof(DataEntryMembershipConnectionTypeDescriptor))]
	[EditorForTypeDescriptor(typeof(DataEntrySocialSecurityNumberConnectionTypeDescriptor))]
	public class WalletDataEntrySettingsView : BaseConnectionSettingsView
	{
		#region Builder widgets

		[Builder.Object] private readonly Label lblWalletType;

		#endregion

		private readonly PasswordEntry txtWallet;

		private readonly Connection connection;

		public WalletDataEntrySettingsView(Connection connection)
			: this(connection, BuilderHelper.CreateBuilder())
		{	
		}

		/// <summary>
		/// The visibility button is created before the password entry, which is handed the same
		/// builder button and the connection as TouchConnection.
		/// </summary>
		private WalletDataEntrySettingsView(Connection connection, Builder builder)
			: base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.connection = connection;

			new PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibility"));
			this.txtWallet = new PasswordEntry(builder.GetRawOwnedObject("txtWallet"),
				builder.GetObject("butVisibility") as Button)
			{
				TouchConnection = this.connection
			};

			// For a connection that is not a data entry, the label and password stay as the layout
			// left them.
			if (this.connection.ConnectionType != ConnectionType.DataEntry)
				return;

			// A common type outside these three cases also leaves the label and password
			// unchanged.
			switch (this.connection.DataEntry.CommonConnectionType())
			{
				case DataEntryConnectionType.DriverLicense:
					this.lblWalletType.Text = UIResources.lblDriverLicense;
					this.txtWallet.Password = this.connection.DataEntry.WalletDriverLicense;
					break;
				case DataEntryConnectionType.Membership:
					this.lblWalletType.Text = UIResources.lblMembershipNumber;
					this.txtWallet.Password = this.connection.DataEntry.WalletMembership;
					break;
				case DataEntryConnectionType.SocialSecurityNumber:
					this.lblWalletType.Text = UIResources.lblSocialSecurityNumber;
					this.txtWallet.Password = this.connection.DataEntry.WalletSocialSecurityNumber;
					break;
			}
		}

		public override bool Save()
		{
			// The type is read again rather than cached, so the property written matches the one
			// the constructor loaded unless the entry's type changed in between. Any other type
			// writes nothing and still returns true.
			switch (this.connection.DataEntry.CommonConnectionType())
			{
				case DataEntryConnectionType.DriverLicense:
					this.connection.DataEntry.WalletDriverLicense = this.txtWallet.Password;
					break;
				case DataEntryConnectionType.Membership:
					this.connection.DataEntry.WalletMembership = this.txtWallet.Password;
					break;
				case DataEntryConnectionType.SocialSecurityNumber:
					this.connection.DataEntry.WalletSocialSecurityNumber = this.txtWallet.Password;
					break;
			}

			return true;
		}
	}
}
