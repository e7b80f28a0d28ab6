/*
 * Edits five custom fields in a connection's meta information. Fields 1 to 3 are single-line
 * title/value pairs with a hidden flag, and fields 4 and 5 pair a title with a multi-line value.
 * LoadSettings runs once from the constructor and shows a localized placeholder for any empty
 * title. Save copies every widget back, then blanks any title still equal to its placeholder, so
 * the placeholder text is never stored as a title. Toggling a checkbox masks and disables the
 * matching value entry.
 */
namespace Client.Views.Connections
{
	using System;
	using Client.Helpers;
	using Client.Interfaces;
	using Client.Views.Controls;
	using Daldevel.RemoteDesktopManager.Business;
	using Daldevel.RemoteDesktopManager.Properties;
	using Gtk;

	public class ConnectionCustomFieldsSettingsView : BaseConnectionSettingsView
    {
	    #pragma warning disable CS0649
	    #pragma warning disable CS0169
		[Builder.Object] private readonly Entry txtCustomTitle1;
		[Builder.Object] private readonly Entry txtCustomValue1;
		[Builder.Object] private readonly global::Gtk.CheckButton chkVisible1;
		[Builder.Object] private readonly Entry txtCustomTitle2;
		[Builder.Object] private readonly Entry txtCustomValue2;
		[Builder.Object] private readonly global::Gtk.CheckButton chkVisible2;
		[Builder.Object] private readonly Entry txtCustomTitle3;
		[Builder.Object] private readonly Entry txtCustomValue3;
		[Builder.Object] private readonly global::Gtk.CheckButton chkVisible3;
		[Builder.Object] private readonly Entry txtCustomTitle4;
		[Builder.Object] private readonly TextView txtCustomValue4;
		[Builder.Object] private readonly Entry txtCustomTitle5;
		[Builder.Object] private readonly TextView txtCustomValue5;
	    #pragma warning restore CS0649
	    #pragma warning restore CS0169

		private readonly Connection connection;

        public ConnectionCustomFieldsSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionCustomFieldsSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // The connection must be assigned before LoadSettings, which reads it.
            this.connection = connection;

            LoadSettings();
        }

        public override bool Save()
		{
			// With no meta information there is nothing to write to; the edits are dropped and
			// Save still reports success.
			if (connection.MetaInformation == null)
			{
				return true;
			}

			connection.MetaInformation.CustomField1Title = this.txtCustomTitle1.Text;
			connection.MetaInformation.CustomField1Value = this.txtCustomValue1.Text;
			connection.MetaInformation.CustomField1Hidden = this.chkVisible1.Active;

			connection.MetaInformation.CustomField2Title = this.txtCustomTitle2.Text;
			connection.MetaInformation.CustomField2Value = this.txtCustomValue2.Text;
			connection.MetaInformation.CustomField2Hidden = this.chkVisible2.Active;

			connection.MetaInformation.CustomField3Title = this.txtCustomTitle3.Text;
			connection.MetaInformation.CustomField3Value = this.txtCustomValue3.Text;
			connection.MetaInformation.CustomField3Hidden = this.chkVisible3.Active;

			connection.MetaInformation.CustomField4Title = this.txtCustomTitle4.Text;
			// Multi-line values are read from the TextView buffer rather than from a Text
			// property.
			connection.MetaInformation.CustomField4Value = this.txtCustomValue4.Buffer.Text;

			connection.MetaInformation.CustomField5Title = this.txtCustomTitle5.Text;
			connection.MetaInformation.CustomField5Value = this.txtCustomValue5.Buffer.Text;

			// Example: if the user leaves title 1 showing its placeholder, the stored title
			// becomes empty, and the next load shows the placeholder again. A title typed to
			// exactly match the placeholder is also cleared.
			if (connection.MetaInformation.CustomField1Title == UIResources.lblCustomFieldTitle1)
			{
				connection.MetaInformation.CustomField1Title = string.Empty;
			}

			if (connection.MetaInformation.CustomField2Title == UIResources.lblCustomFieldTitle2)
			{
				connection.MetaInformation.CustomField2Title = string.Empty;
			}

			if (connection.MetaInformation.CustomField3Title == UIResources.lblCustomFieldTitle3)
			{
				connection.MetaInformation.CustomField3Title = string.Empty;
			}

			if (connection.MetaInformation.CustomField4Title == UIResources.lblCustomFieldTitle4)
			{
				connection.MetaInformation.CustomField4Title = string.Empty;
			}

			if (connection.MetaInformation.CustomField5Title == UIResources.lblCustomFieldTitle5)
			{
				connection.MetaInformation.CustomField5Title = string.Empty;
			}
			
			return true;
		}

		private void LoadSettings()
		{
			// A null, empty or whitespace-only title shows the placeholder. When MetaInformation
			// is null, each value falls back to empty and each flag to false.
			txtCustomTitle1.Text = string.IsNullOrWhiteSpace(connection.MetaInformation?.CustomField1Title) ? UIResources.lblCustomFieldTitle1 : connection.MetaInformation.CustomField1Title;
			txtCustomValue1.Text = connection.MetaInformation?.CustomField1Value ?? string.Empty;
			// An active checkbox means the field is hidden, which matches what Save writes to
			// CustomField1Hidden.
			chkVisible1.Active = connection.MetaInformation?.CustomField1Hidden ?? false;
			txtCustomTitle2.Text = string.IsNullOrWhiteSpace(connection.MetaInformation?.CustomField2Title) ? UIResources.lblCustomFieldTitle2 : connection.MetaInformation.CustomField2Title;
			txtCustomValue2.Text = connection.MetaInformation?.CustomField2Value ?? string.Empty;
			chkVisible2.Active = connection.MetaInformation?.CustomField2Hidden ?? false;
			txtCustomTitle3.Text = string.IsNullOrWhiteSpace(connection.MetaInformation?.CustomField3Title) ? UIResources.lblCustomFieldTitle3 : connection.MetaInformation.CustomField3Title;
			txtCustomValue3.Text = connection.MetaInformation?.CustomField3Value ?? string.Empty;
			chkVisible3.Active = connection.MetaInformation?.CustomField3Hidden ?? false;
			txtCustomTitle4.Text = string.IsNullOrWhiteSpace(connection.MetaInformation?.CustomField4Title) ? UIResources.lblCustomFieldTitle4 : connection.MetaInformation.CustomField4Title;
			// The TextView fields have no hidden flag and are loaded through their buffers.
			txtCustomValue4.Buffer.Text = connection.MetaInformation?.CustomField4Value ?? string.Empty;
			txtCustomTitle5.Text = string.IsNullOrWhiteSpace(connection.MetaInformation?.CustomField5Title) ? UIResources.lblCustomFieldTitle5 : connection.MetaInformation.CustomField5Title;
			txtCustomValue5.Buffer.Text = connection.MetaInformation?.CustomField5Value ?? string.Empty;
		}

		/// <summary>
		/// On an Entry, Visibility false masks the characters and Sensitive false blocks editing.
		/// Checked therefore gives a masked, disabled value; unchecked gives a plain, editable one.
		/// Fields 4 and 5 have no such toggle.
		/// </summary>
		private void OnVisibility1Toggle(object sender, EventArgs args)
		{
			txtCustomValue1.Visibility = txtCustomValue1.Sensitive = !chkVisible1.Active;
		}

		private void OnVisibility2Toggle(object sender, EventArgs args)
		{
			txtCustomValue2.Visibility = txtCustomValue2.Sensitive = !chkVisible2.Active;
		}

		private void OnVisibility3Toggle(object sender, EventArgs args)
		{
			txtCustomValue3.Visibility = txtCustomValue3.Sensitive = !chkVisible3.Active;
		}
	}
}
