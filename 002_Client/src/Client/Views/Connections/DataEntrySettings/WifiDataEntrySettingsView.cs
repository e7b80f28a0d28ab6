/*
 * Edits the Wi-Fi data-entry fields of a connection: base station, host address, AirPort ID,
 * network name, support phone number, wireless security type and three passwords. The constructor
 * binds the builder widgets and pairs each password entry with its own visibility button. It then
 * copies the stored values into the widgets and selects the stored security type in the combo.
 * Save copies everything back, and a single generator handler fills whichever password field
 * matches the button that raised it.
 */
using System;
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Core;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Client.Views.Connections.DataEntrySettings
{
	[EditorForTypeDescriptor(typeof(DataEntryWifiConnectionTypeDescriptor))]
	public class WifiDataEntrySettingsView : BaseConnectionSettingsView
	{
		/// <summary>
		/// Model column that holds the WifiSecurity enum value for each combo row, as read in Save.
		/// </summary>
		private const int SECURITY_VALUE_COLUMN = 1;
		
		/// <summary>
		/// Generator buttons; OnShowPasswordGenerator compares its sender against these three to
		/// pick the target field.
		/// </summary>
		[Builder.Object] private readonly Button butPasswordBaseStation;
		[Builder.Object] private readonly Button butPasswordNetwork;
		[Builder.Object] private readonly Button butPasswordStorage;
		[Builder.Object] private readonly ComboBox cbWirelessSecurity;
		[Builder.Object] private readonly Entry txtBaseStationName;
		[Builder.Object] private readonly Entry txtHost;
		[Builder.Object] private readonly Entry txtAirportID;
		[Builder.Object] private readonly Entry txtNetworkName;
		[Builder.Object] private readonly Entry txtSupportPhoneNumber;
		
		private readonly PasswordEntry txtBaseStationPassword;
		private readonly PasswordEntry txtWirelessNetworkPassword;
		private readonly PasswordEntry txtAttachedStoragePassword;
		private readonly Connection dataEntryConnection;

		public WifiDataEntrySettingsView(Connection dataEntryConnection) : this(dataEntryConnection, BuilderHelper.CreateBuilder())
		{
		}

		private WifiDataEntrySettingsView(Connection dataEntryConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			this.dataEntryConnection = dataEntryConnection;
			new PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibilityBaseStationPassword"));
			new PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibilityNetworkPassword"));
			new PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibilityStoragePassword"));
			// Each entry is given the visibility button whose name matches its own, so each button
			// toggles only its own password.
			txtBaseStationPassword = new PasswordEntry(builder.GetRawOwnedObject("txtBaseStationPassword"), builder.GetObject("butVisibilityBaseStationPassword") as Button){TouchConnection = this.dataEntryConnection};
			txtWirelessNetworkPassword = new PasswordEntry(builder.GetRawOwnedObject("txtWirelessNetworkPassword"), builder.GetObject("butVisibilityNetworkPassword") as Button){TouchConnection = this.dataEntryConnection};
			txtAttachedStoragePassword = new PasswordEntry(builder.GetRawOwnedObject("txtAttachedStoragePassword"), builder.GetObject("butVisibilityStoragePassword") as Button){TouchConnection = this.dataEntryConnection};

			txtBaseStationName.Text = dataEntryConnection.DataEntry.WifiBaseStationName;
			txtBaseStationPassword.Password = dataEntryConnection.DataEntry.WifiBaseStationPassword;
			txtHost.Text = dataEntryConnection.DataEntry.WifiServerIpAddress;
			txtAirportID.Text = dataEntryConnection.DataEntry.WifiAirPortId;
			txtNetworkName.Text = dataEntryConnection.DataEntry.WifiNetworkName;
			txtWirelessNetworkPassword.Password = dataEntryConnection.DataEntry.WifiWirelessNetworkPassword;
			txtAttachedStoragePassword.Password = dataEntryConnection.DataEntry.WifiAttachedStoragePassword;
			txtSupportPhoneNumber.Text = dataEntryConnection.DataEntry.WifiSupportPhoneNumber;
			// Fills the combo with localized WifiSecurity values and selects the one equal to the
			// stored value.
			EnumHelper.PopulateLocalized<WifiSecurity>(cbWirelessSecurity, (value) => value == dataEntryConnection.DataEntry.WifiWirelessSecurity);
		}

		/// <summary>
		/// Text and password fields are written before the security combo is checked. A false
		/// return therefore still leaves them saved on the data entry, and only
		/// WifiWirelessSecurity is skipped.
		/// </summary>
		public override bool Save()
		{
			dataEntryConnection.DataEntry.WifiBaseStationName = txtBaseStationName.Text;
			dataEntryConnection.DataEntry.WifiBaseStationPassword = txtBaseStationPassword.Password;
			dataEntryConnection.DataEntry.WifiServerIpAddress = txtHost.Text;
			dataEntryConnection.DataEntry.WifiAirPortId = txtAirportID.Text;
			dataEntryConnection.DataEntry.WifiNetworkName = txtNetworkName.Text;
			dataEntryConnection.DataEntry.WifiWirelessNetworkPassword = txtWirelessNetworkPassword.Password;
			dataEntryConnection.DataEntry.WifiAttachedStoragePassword = txtAttachedStoragePassword.Password;
			dataEntryConnection.DataEntry.WifiSupportPhoneNumber = txtSupportPhoneNumber.Text;

			if (!cbWirelessSecurity.GetActiveIter(out var iter))
			{
				return false;
			}

			dataEntryConnection.DataEntry.WifiWirelessSecurity = (WifiSecurity) cbWirelessSecurity.Model.GetValue(iter, SECURITY_VALUE_COLUMN);
			return true;
		}

		/// <summary>
		/// Shared by the three generator buttons; an empty or cancelled result leaves every field
		/// unchanged.
		/// </summary>
		private void OnShowPasswordGenerator(object sender, EventArgs args)
		{
			var password = UIManager.ShowPasswordGenerator(true);

			if (string.IsNullOrEmpty(password))
			{
				return;
			}

			// The sender is matched by reference, and a sender that is none of the three buttons
			// changes nothing.
			if ((Button) sender == butPasswordBaseStation)
			{
				txtBaseStationPassword.Password = password;
			}
			else if ((Button) sender == butPasswordNetwork)
			{
				txtWirelessNetworkPassword.Password = password;
			}
			else if ((Button) sender == butPasswordStorage)
			{
				txtAttachedStoragePassword.Password = password;
			}
		}
	}
}
