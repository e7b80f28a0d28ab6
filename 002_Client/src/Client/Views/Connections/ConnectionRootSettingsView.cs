/*
 * Shows and edits four root-level feature switches of a connection, plus a read-only data version
 * label. The constructor wires the widgets, decides which switches can be changed from whether the
 * private connection is current and whether the user is an administrator, and then loads the
 * values. Save copies each check state back to connection.Root.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionRootSettingsView : BaseConnectionSettingsView
    {
        #region Fields - Gtk

#pragma warning disable 649
        [Builder.Object]
        private readonly CheckButton chkAllowRTFDescription;

        [Builder.Object]
        private readonly CheckButton chkAllowClearPasswordHistory;

        [Builder.Object]
        private readonly CheckButton chkAllowDataEntryMultiSelect;

        [Builder.Object]
        private readonly CheckButton chkAllowInformationNote;

        [Builder.Object]
        private readonly Label lblVersion;
#pragma warning restore 649

        #endregion

        #region Fields

        private readonly Connection connection;

        #endregion

        public ConnectionRootSettingsView(Connection connection) : this(connection, Helpers.BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionRootSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);

            this.connection = connection;

            // When the user is not an administrator or the private connection is current, the RTF
            // switch stays visible but disabled, while the other three are hidden.
            this.chkAllowRTFDescription.Sensitive = !PrivateConnectionManager.IsCurrent && SecurityManager.IsAdministrator;
            this.chkAllowClearPasswordHistory.Visible = !PrivateConnectionManager.IsCurrent && SecurityManager.IsAdministrator;
            this.chkAllowDataEntryMultiSelect.Visible = !PrivateConnectionManager.IsCurrent && SecurityManager.IsAdministrator;
            this.chkAllowInformationNote.Visible = !PrivateConnectionManager.IsCurrent && SecurityManager.IsAdministrator;

            LoadSettings();
        }

        #region Methods

        #region Overrides

        public override bool Save()
        {
            // Writes all four switches, including hidden or disabled ones, so those keep the value
            // LoadSettings gave them.
            connection.Root.AllowRTF = this.chkAllowRTFDescription.Active;
            connection.Root.AllowClearPasswordHistory = this.chkAllowClearPasswordHistory.Active;
            connection.Root.AllowDataEntryMultiSelect = this.chkAllowDataEntryMultiSelect.Active;
            connection.Root.AllowInformationNote = this.chkAllowInformationNote.Active;

            return true;
        }

        #endregion

        #region Private

        private void LoadSettings()
        {
            // On the private connection the RTF box loads unchecked whatever is stored, and since
            // it is also disabled there, Save writes AllowRTF as false.
            this.chkAllowRTFDescription.Active = connection.Root.AllowRTF && !PrivateConnectionManager.IsCurrent;
            this.chkAllowClearPasswordHistory.Active = connection.Root.AllowClearPasswordHistory;
            this.chkAllowDataEntryMultiSelect.Active = connection.Root.AllowDataEntryMultiSelect;
            this.chkAllowInformationNote.Active = connection.Root.AllowInformationNote;

            // Prefixes the data version with "1.", so a DataVersion of 5 shows as the label text
            // followed by ": 1.5".
            this.lblVersion.Text = UIResources.lblDataVersion + ": 1." + connection.Root.DataVersion;
        }

        #endregion

        #endregion
    }
}
