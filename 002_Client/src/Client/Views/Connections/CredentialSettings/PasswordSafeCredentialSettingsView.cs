/*
 * Edits the settings a credential connection uses to read an entry from a Password Safe database
 * file: the file path, the entry uuid, its group and title, and whether to prompt for the
 * credential. LoadSettings copies these from the connection into the widgets, and Save writes them
 * back without any checks. OnBrowseDatabase picks the file. OnBrowseGroup first saves the current
 * fields into the connection, then lets the user choose an entry from a copy of the credentials.
 * It then reads that entry's title and group from the file by uuid.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Core;
using Daldevel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Daldevel.Utils;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(PasswordSafeCredentialResolverConnectionTypeDescriptor))]
    public class PasswordSafeCredentialSettingsView : BaseConnectionSettingsView
    {
        [Builder.Object]
        private readonly Entry txtDatabase;
        [Builder.Object]
        private readonly Entry txtGroup;
        [Builder.Object]
        private readonly Entry txtTitle;
        [Builder.Object]
        private readonly CheckButton chkPromptList;
        [Builder.Object]
        private readonly SizeGroup sgPromptList;
        private readonly Connection connection;
        /// <summary>
        /// The selected entry's uuid has no widget. LoadSettings and OnBrowseGroup set it, and Save
        /// stores it.
        /// </summary>
        private string uuid;

        public PasswordSafeCredentialSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private PasswordSafeCredentialSettingsView(Connection connection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            LoadSettings();
        }

        /// <summary>
        /// Always returns true and copies the fields as they are, empty values included.
        /// </summary>
        public override bool Save()
        {
            connection.Credentials.PasswordSafeDatabase = txtDatabase.Text;
            connection.Credentials.PasswordSafeUuid = uuid;
            connection.Credentials.PasswordSafeGroup = txtGroup.Text;
            connection.Credentials.PasswordSafeTitle = txtTitle.Text;
            connection.Credentials.PromptForCredential = chkPromptList.Active;

            return true;
        }

        private void LoadSettings()
        {
            txtDatabase.Text = connection.Credentials.PasswordSafeDatabase;
            uuid = connection.Credentials.PasswordSafeUuid;
            txtGroup.Text = connection.Credentials.PasswordSafeGroup;
            txtTitle.Text = connection.Credentials.PasswordSafeTitle;
            chkPromptList.Active = connection.Credentials.PromptForCredential;
        }

        private void OnBrowseDatabase(object sender, EventArgs args)
        {
            // The file filter lists only *.psafe3 files, and the dialog starts in the user's
            // profile folder.
            string[] extensions = { "psafe3" };
            var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept)
            {
                Filter = new FileFilter()
            };

            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            Array.ForEach(extensions, ext => dialog.Filter.AddPattern("*." + ext));
            // Only an Accept response changes the path, and the dialog is destroyed either way.
            if (dialog.Run() == (int)ResponseType.Accept)
            {
                txtDatabase.Text = dialog.Filename;
            }
            dialog.Destroy();
        }

        private void OnBrowseGroup(object sender, EventArgs args)
        {
            // The typed path must name an existing file before the entry list can be read.
            if (!System.IO.File.Exists(txtDatabase.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheDatabaseDoesNotExist);
                return;
            }

            // This writes the current field values into connection.Credentials before the dialog
            // opens, even if the selection is then canceled.
            if (!Save())
            {
                return;
            }

            // A clone is passed, so the dialog works on a copy of the just-saved credentials
            // rather than on the connection itself.
            ISelectPasswordSafeEntryResult result =  UIService.SelectPasswordSafeEntry(connection.Credentials.Clone());
            if (result.Canceled)
            {
                return;
            }

            // The uuid from the selection result is the key used to look up the entry's title and
            // group in the same file.
            var reader = new PasswordSafeReader(txtDatabase.Text);
            uuid = result.CredentialDynamicParameter.Value;
            txtTitle.Text = reader.GetTitle(uuid);
            txtGroup.Text = reader.GetGroup(uuid);
        }

        private void OnHelp(object sender, EventArgs args)
        {
            // Opens the Password Safe project web page.
            TrackingService.OpenUrl("http://pwsafe.org/");
        }

        /// <summary>
        /// While list prompting is on, the widgets for a fixed entry are disabled.
        /// </summary>
        private void OnPromptWithListToggle(object sender, EventArgs args)
        {
            sgPromptList.Widgets.ForEach(widget => widget.Sensitive = !chkPromptList.Active);
        }
    }
}
