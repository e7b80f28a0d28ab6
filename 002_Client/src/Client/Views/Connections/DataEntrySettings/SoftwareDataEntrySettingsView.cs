/*
 * Edits the software-license fields of a data-entry connection in a Gtk form built from a builder
 * layout. The public constructor creates the builder, and the private one binds the widgets and
 * loads their values from the connection. Save copies the widget values back only when the entry
 * has a Software type info. Optional purchase and renewal dates each pair a check button with a
 * calendar, and the toggle handlers grey out a calendar while its check is off.
 */
using System;
using System.Linq;
using Client.Helpers;
using Gtk;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Views.Connections.DataEntrySettings
{
	[EditorForTypeDescriptor(typeof(DataEntrySoftwareConnectionTypeDescriptor))]
	public class SoftwareDataEntrySettingsView : BaseConnectionSettingsView
	{
		#region Builder widgets

		[Builder.Object] private readonly Entry txtSoftware;
		[Builder.Object] private readonly Entry txtVersion;
		[Builder.Object] private readonly Entry txtLicensedTo;
		[Builder.Object] private readonly Entry txtEmail;
		[Builder.Object] private readonly Button butCopy;
		
		[Builder.Object] private readonly CheckButton chkPurchaseDate;
		[Builder.Object] private readonly Calendar calendarPurchaseDate;
		[Builder.Object] private readonly CheckButton chkRenewalDate;
		[Builder.Object] private readonly Calendar calendarRenewalDate;

		[Builder.Object] private readonly TextView txtVwLicenses;
		[Builder.Object] private readonly ComboBox cbHidden;
		[Builder.Object] private readonly ListStore storeHidden;

		#endregion

		private readonly Connection connection;

		public SoftwareDataEntrySettingsView(Connection connection)
			: this(connection, BuilderHelper.CreateBuilder())
		{	
		}

		/// <summary>
		/// Autoconnect fills the [Builder.Object] fields and wires the handlers, so it must run
		/// before Translate and LoadSettings touch any widget. The connection is stored before
		/// LoadSettings because that method reads it.
		/// </summary>
		private SoftwareDataEntrySettingsView(Connection connection, Builder builder)
			: base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.connection = connection;
			LoadSettings();
		}
		
		public override bool Save()
		{
			// When no type info of the entry is Software, nothing is written and the save still
			// counts as successful.
			if (!connection.DataEntry.ConnectionTypeInfos.Any(typeInfo => typeInfo.DataEntryConnectionType == DataEntryConnectionType.Software))
				return true;

			this.connection.DataEntry.Software = this.txtSoftware.Text;
			this.connection.DataEntry.SoftwareVersion = this.txtVersion.Text;
			this.connection.DataEntry.SoftwareUserName = this.txtLicensedTo.Text;
			this.connection.DataEntry.SoftwareEmail = this.txtEmail.Text;
			this.connection.DataEntry.SoftwareSerials = this.txtVwLicenses.Buffer.Text;
			// An unchecked box stores null, whatever date the calendar shows.
			this.connection.DataEntry.SoftwarePurchase = this.chkPurchaseDate.Active ? this.calendarPurchaseDate.Date : new DateTime?();
			this.connection.DataEntry.SoftwareExpiration = this.chkRenewalDate.Active ? this.calendarRenewalDate.Date : new DateTime?();

			TreeIter iter;
			// With no active row in the hidden combo, SoftwareHidden keeps its previous value;
			// otherwise column 1 of storeHidden holds the DefaultBoolean.
			if (this.cbHidden.GetActiveIter(out iter))
			{
				this.connection.DataEntry.SoftwareHidden = (DefaultBoolean) this.storeHidden.GetValue(iter, 1);
			}

			return true;
		}

		public override void SetViewOnly()
		{
			// The base call runs first so that re-enabling the copy button is not undone, and the
			// licenses can still be copied in view-only mode.
			base.SetViewOnly();
			this.butCopy.Sensitive = true;
		}
		
		private void LoadSettings()
		{
			var dataSource = DataSourceManager.GetCurrentDataSource();
			// Sensitive properties are resolved before any field is read, so the widgets receive
			// the resolved values.
			if (dataSource.ForceSecureFieldsWhenAvailable && dataSource.MustResolveSensitiveProperties)
			{
				ActionManager.ResolveSensitives(this.connection);
			}

			this.txtSoftware.Text = this.connection.DataEntry.Software;
			this.txtVersion.Text = this.connection.DataEntry.SoftwareVersion;
			this.txtLicensedTo.Text = this.connection.DataEntry.SoftwareUserName;
			this.txtEmail.Text = this.connection.DataEntry.SoftwareEmail;
			this.txtVwLicenses.Buffer.Text = this.connection.DataEntry.SoftwareSerials;
			this.chkPurchaseDate.Active = this.connection.DataEntry.SoftwarePurchase.HasValue;
			// A missing date leaves the check off and the calendar on today. For example, a null
			// SoftwarePurchase shows today's date, but Save writes null again while the check
			// stays off.
			this.calendarPurchaseDate.Date = this.connection.DataEntry.SoftwarePurchase ?? DateTime.Today;
			this.chkRenewalDate.Active = this.connection.DataEntry.SoftwareExpiration.HasValue;
			this.calendarRenewalDate.Date = this.connection.DataEntry.SoftwareExpiration ?? DateTime.Today;

			// Selects the row whose value equals the stored SoftwareHidden.
			EnumHelper.PopulateLocalized<DefaultBoolean>(this.cbHidden, value => value == this.connection.DataEntry.SoftwareHidden);
		}

		private void OnCopy(object sender, EventArgs args)
		{
			ClipboardManager.SetText(this.txtVwLicenses.Buffer.Text);
		}

		private void OnPurchaseDateToggle(object sender, EventArgs args)
		{
			this.calendarPurchaseDate.Sensitive = this.chkPurchaseDate.Active;
		}

		private void OnRenewalDateToggle(object sender, EventArgs args)
		{
			this.calendarRenewalDate.Sensitive = this.chkRenewalDate.Active;
		}
	}
}
