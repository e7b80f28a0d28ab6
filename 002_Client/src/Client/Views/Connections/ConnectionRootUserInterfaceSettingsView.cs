/*
 * Edits the column labels of the tree view's three custom fields, which are stored on the
 * connection root. The constructor wires the entries and loads the stored labels into them. Save
 * copies the entry text back unchanged and always returns true.
 */
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionRootUserInterfaceSettingsView : BaseConnectionSettingsView
    {
        #region Fields - Gtk

#pragma warning disable 649
        [Builder.Object]
        private readonly Entry txtCustomField1;

        [Builder.Object]
        private readonly Entry txtCustomField2;

        [Builder.Object]
        private readonly Entry txtCustomField3;
#pragma warning restore 649

        #endregion

        #region Fields

        private readonly Connection connection;

        #endregion

        #region Constructors

        public ConnectionRootUserInterfaceSettingsView(Connection connection) : this(connection, Helpers.BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionRootUserInterfaceSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills the three entry fields, so it has to run before LoadSettings
            // writes to them.
            builder.Autoconnect(this);
            Helpers.BuilderHelper.Translate(this);

            this.connection = connection;

            this.LoadSettings();
        }

        #endregion

        #region Methods

        #region Overrides

        public override bool Save()
        {
            // No trimming or validation is done, so an emptied entry stores an empty label.
            connection.Root.TreeViewCustomField1ColumnLabel = this.txtCustomField1.Text;
            connection.Root.TreeViewCustomField2ColumnLabel = this.txtCustomField2.Text;
            connection.Root.TreeViewCustomField3ColumnLabel = this.txtCustomField3.Text;

            return true;
        }

        #endregion

        #region Private

        private void LoadSettings()
        {
            this.txtCustomField1.Text = connection.Root.TreeViewCustomField1ColumnLabel;
            this.txtCustomField2.Text = connection.Root.TreeViewCustomField2ColumnLabel;
            this.txtCustomField3.Text = connection.Root.TreeViewCustomField3ColumnLabel;
        }

        #endregion

        #endregion
    }
}
