/*
 * Loads a connection's free-text notes into a single TextView at construction and writes them back
 * on Save. Both steps are skipped when no connection is given or
 * SecurityManager.CanViewInformations is false.
 */
using System;
using Gtk;
using Client.Helpers;
using Client.Interfaces;
using Connection = Daldevel.RemoteDesktopManager.Business.Connection;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views.Connections.AssetSettings
{
    public class ConnectionAssetSettingsNotesView : Grid, ISettingPage
    {
        [Builder.Object]
        readonly TextView txtNotes;

        readonly Connection connection;

        public ConnectionAssetSettingsNotesView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionAssetSettingsNotesView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            LoadSettings();
        }

        public bool Save()
        {
            // A false result here makes the container's Save report failure.
            if (connection == null || SecurityManager.CanViewInformations == false)
            {
                return false;
            }

            connection.MetaInformation.Notes = txtNotes.Buffer.Text;
            return true;
        }

        private void LoadSettings()
        {
            if (connection == null || SecurityManager.CanViewInformations == false)
            {
                return;
            }

            // When loading is skipped, the buffer keeps whatever text the Builder layout gave it.
            txtNotes.Buffer.Text = connection.MetaInformation.Notes;
        }
    }
}
