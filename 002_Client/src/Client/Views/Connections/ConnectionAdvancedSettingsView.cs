namespace Client.Views.Connections
{
	using System;
	using System.IO;
	using System.Reflection;
	using Client.Helpers;
	using Client.Interfaces;
	using Client.Views.Controls;
	using Daldevel.RemoteDesktopManager.Business;
	using Daldevel.RemoteDesktopManager.Managers;
	using Daldevel.RemoteDesktopManager.Properties;
	using Gtk;
	using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
	using Daldevel.RemoteDesktopManager;
	using Daldevel.Utils;
	using Daldevel.RemoteDesktopManager.Kernel;
	using Action = System.Action;

	public class ConnectionAdvancedSettingsView : BaseConnectionSettingsView
    {
	    #pragma warning disable CS0649
	    #pragma warning disable CS0169
			[Builder.Object] private readonly Entry txtDatabaseID;
			[Builder.Object] private readonly Entry txtDataSourceID;
			[Builder.Object] private readonly Entry txtSessionID;
			[Builder.Object] private readonly Entry txtCommandLine;
			[Builder.Object] private readonly ComboBox cbAllowMultipleConnection;
			[Builder.Object] private readonly ComboBox cbUsernameFormat;
			[Builder.Object] private readonly global::Gtk.Image imgTip;
			[Builder.Object] private readonly global::Gtk.Image imgCopy;
	    #pragma warning restore CS0649
	    #pragma warning restore CS0169

		private readonly Connection conn;

		/// <summary>
		/// This chains to the private constructor, which builds the widgets. The field is only
		/// assigned after that constructor returns, so code there must use the connection
		/// parameter, not this field.
		/// </summary>
		public ConnectionAdvancedSettingsView (Connection connection) : this(connection, BuilderHelper.CreateBuilder())
		{
			this.conn = connection;
		}

		private ConnectionAdvancedSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			// Autoconnect fills the [Builder.Object] fields and wires the handlers, so it must run
			// before any field is touched.
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.imgTip.Pixbuf = ImageResources.SectionInformationSmall;
			this.imgCopy.Pixbuf = ImageResources.RibbonCopySmall;

			this.txtDataSourceID.Text = ConnectionManager.DataSource.ID.ToString();
			this.txtDatabaseID.Text = DataSourceService.DBID;
			this.txtSessionID.Text = connection.ID.ToString();

			// The entry assembly can be null when the process is not started from a managed
			// executable; the command line is then left empty.
			var location = Assembly.GetEntryAssembly();
			if (location != null)
			{
				var exePath = new FileInfo(location.Location).Directory;
				if (exePath != null)
				{
					var path = exePath.ToString();
					this.txtCommandLine.Text =
						$"open -a \"{path}\" \"rdm://open?DataSource={ConnectionManager.DataSource.ID}&Session={connection.ID.ToString()}\"";
				}
			}

			// The predicate marks which localized value is selected initially, here the
			// connection's stored setting.
			EnumHelper.PopulateLocalized<DefaultBoolean>(this.cbAllowMultipleConnection, (value) => value == connection.MetaInformation.AllowMultipleConnections);
			EnumHelper.PopulateLocalized<ConnectionUserNameFormat>(this.cbUsernameFormat, (value) => value == connection.UserNameFormat);
		}

		public override bool Save()
		{
			// GetActiveIter returns false when nothing is selected; the connection then keeps its
			// previous value. Column 1 of the model is read as the enum value.
			if (this.cbAllowMultipleConnection.GetActiveIter(out TreeIter iter))
            {
				conn.MetaInformation.AllowMultipleConnections = (DefaultBoolean)this.cbAllowMultipleConnection.Model.GetValue(iter, 1);
			}

			if (this.cbUsernameFormat.GetActiveIter(out TreeIter iterUsernameFormat))
			{
				conn.UserNameFormat = (ConnectionUserNameFormat)this.cbUsernameFormat.Model.GetValue(iterUsernameFormat, 1);
			}
		
			return true;
		}

		private void OnBtnCommandLineClick(object sender, EventArgs args)
		{
			ClipboardManager.SetText(this.txtCommandLine.Text);
			UIManager.ShowMessage($"{MsgResources.CommandLineCopiedToClipboard}\n{this.txtCommandLine.Text}");
		}

		private void OnBtnCreateDesktopAliasClicked(object sender, EventArgs args)
		{
		}

		private void OnBtnCreateWebUrlClicked(object sender, EventArgs args)
		{
			// This differs from the command-line button: the URI comes from the protocol handler
			// manager for this connection rather than from the text box.
			var uri = ProtocolHandlerManager.GenerateUri(conn, ProtocolHandlerAction.OpenConnection);
			ClipboardManager.SetText(uri);
			UIManager.ShowMessage($"{MsgResources.CopyWebProtocolHandler}{uri}");
		}
	}
}
