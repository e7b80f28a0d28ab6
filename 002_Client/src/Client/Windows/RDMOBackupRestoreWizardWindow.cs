/*
 * Shows one backup history record and restores it to one of three targets: the current data
 * source, a new data source with a typed name, or an encrypted file protected by a master key. The
 * constructor fills the detail labels from the record, or blanks them when the record is null, and
 * wraps the master key entry with its visibility button. OnDataChange enables OK only when a
 * record exists and the chosen target has its required input, and it toggles the master key
 * controls in step with the radio buttons. OnOk runs the restore for the active target, optionally
 * taking a forced backup first. OnSelect ends the dialog with Cancel and reopens the backup
 * history in restore mode.
 */
using System;
using System.Globalization;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;

namespace Client.Windows
{
    public class RDMOBackupRestoreWizardWindow : BaseModalDialog
    {
        [Builder.ObjectAttribute] private readonly Image imgFavorite;
        [Builder.ObjectAttribute] private readonly Label lblId;
        [Builder.ObjectAttribute] private readonly Label lblDate;
        [Builder.ObjectAttribute] private readonly Label lblUsername;
        [Builder.ObjectAttribute] private readonly Label lblMachineName;
        [Builder.ObjectAttribute] private readonly Label lblEntryCount;
        [Builder.ObjectAttribute] private readonly Label lblItemCount;
        [Builder.ObjectAttribute] private readonly Label lblMode;
        [Builder.ObjectAttribute] private readonly Label lblNote;
        [Builder.ObjectAttribute] private readonly Button butSelect;
        [Builder.ObjectAttribute] private readonly RadioButton radCurrentDataSource;
        [Builder.ObjectAttribute] private readonly RadioButton radAddNewDataSource;
        [Builder.ObjectAttribute] private readonly RadioButton radFileWithEncryption;
        [Builder.ObjectAttribute] private readonly CheckButton chkBackupBeforeRestore;
        [Builder.ObjectAttribute] private readonly Entry txtName;
        /// <summary>
        /// Groups the master key widgets so that PasswordControlSensitive can enable or disable all
        /// of them together.
        /// </summary>
        [Builder.ObjectAttribute] private readonly SizeGroup sgMasterKey;
        [Builder.ObjectAttribute] private readonly Button butOk;

        /// <summary>
        /// Created in code rather than autoconnected, because it pairs the builder's txtMasterKey
        /// entry with the visibility button.
        /// </summary>
        private readonly Views.Controls.PasswordEntry txtMasterKey;
        
        public RDMOBackupRestoreWizardWindow(RDMOBackupHistory history) : this(history, BuilderHelper.CreateBuilder()) { }
        private RDMOBackupRestoreWizardWindow(RDMOBackupHistory history, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Constructed on the builder's visibility button; the instance is not stored.
            new Views.Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            txtMasterKey = new Views.Controls.PasswordEntry(builder.GetRawOwnedObject("txtMasterKey"), builder.GetObject("butPasswordVisibility") as Button);
            
            History = history;
            // With a null record every label is blank and the star is hidden, and OnDataChange
            // keeps OK disabled because it requires a record.
            if (History == null)
            {
                lblId.Text = string.Empty;
                lblDate.Text = string.Empty;
                lblUsername.Text = string.Empty;
                lblMachineName.Text = string.Empty;
                lblEntryCount.Text = string.Empty;
                lblItemCount.Text = string.Empty;
                lblMode.Text = string.Empty;
                lblNote.Text = string.Empty;
                imgFavorite.Visible = false;
            }
            else
            {
                // The ID is padded to five digits, so 42 becomes 00042; an ID of six or more
                // digits is shown unpadded.
                lblId.Text = History.ID.ToString(CultureInfo.InvariantCulture).PadLeft(5, '0');
                // Both parts come from the UTC date converted to local time: the application's
                // date format followed by the short time.
                lblDate.Text = $"{History.UtcDate.ToLocalTime().ToString(FormatManager.GetDateFormat())} {History.UtcDate.ToLocalTime().ToShortTimeString()}";
                lblUsername.Text = History.UserName;
                lblMachineName.Text = History.MachineName;
                lblEntryCount.Text = History.EntryCount.ToString(CultureInfo.InvariantCulture);
                lblItemCount.Text = History.ItemCount.ToString(CultureInfo.InvariantCulture);
                lblMode.Text = History.ManualBackup ? Daldevel.RemoteDesktopManager.Properties.UIResources.lblManual : Daldevel.RemoteDesktopManager.Properties.UIResources.lblAutomatic;
                lblNote.Text = History.Note;
                imgFavorite.Visible = History.Star;
            }

            // Sets the initial sensitivity of the master key controls from the radio state, before
            // any change event has fired.
            sgMasterKey.Widgets.ForEach(PasswordControlSensitive);
        }
        
        private RDMOBackupHistory History { get; }
        /// <summary>
        /// Destination name passed to both restore targets other than the current data source.
        /// </summary>
        private string BackupDataSourceName => BackupManager.DestinationName;

        private void OnSelect(object sender, EventArgs args)
        {
            // Responds Cancel before hiding, so the caller sees that no restore took place from
            // this dialog.
            Respond(ResponseType.Cancel);

            Hide();
            ActionManager.ShowBackupHistory(RDMOBackupHistoryWindow.BackupHistoryMode.Restore);
        }

        private void OnOk(object sender, EventArgs args)
        {
            // If no radio button is active, no branch runs and the dialog stays open.
            if (radCurrentDataSource.Active)
            {
                if (chkBackupBeforeRestore.Active)
                {
                    // The root connection goes first, followed by every connection the manager
                    // holds, and all of them are passed to the forced backup.
                    var connections = new System.Collections.Generic.List<Connection> { RootConnectionManager.RootConnection };
                    connections.AddRange(ConnectionManager.Connections);
                    
                    BackupManager.BackupForce(ConnectionManager.DataSource, connections.ToArray(), EngineCurrencyManager.CurrentUIEngine.Stats.EntryCount);
                }
                
                BackupManager.Restore(History.ID.ToString());
                Respond(ResponseType.Ok);
                Hide();
            }
            else if (radAddNewDataSource.Active)
            {
                BackupManager.RestoreToNewDatasource(BackupDataSourceName, History.ID.ToString(), txtName.Text);
                Respond(ResponseType.Ok);
                Hide();
            }
            else if (radFileWithEncryption.Active)
            {
                // Unlike the other targets, a false result keeps the dialog open, so the user can
                // change the key and press OK again.
                if (BackupManager.RestoreToSecureRdmFile(BackupDataSourceName, History.ID.ToString(), txtMasterKey.Password.ToSecureString()))
                {
                    Respond(ResponseType.Ok);
                    Hide();
                }
            }
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            string result = UIManager.ShowPasswordGenerator(true);
            // The key is replaced only when the generator returns text; an empty or null result
            // leaves the entry unchanged.
            if (!string.IsNullOrEmpty(result))
            {
                txtMasterKey.Password = result;
            }
        }

        /// <summary>
        /// OK needs a history entry plus the input that the chosen target requires: nothing for the
        /// current source, a name for a new source, a master key for the file. The master key
        /// controls follow the target.
        /// </summary>
        private void OnDataChange(object sender, EventArgs args)
        {
            butOk.Sensitive = History != null &&
                (radCurrentDataSource.Active || 
                 (radAddNewDataSource.Active && !string.IsNullOrEmpty(txtName.Text)) ||
                 (radFileWithEncryption.Active && !string.IsNullOrEmpty(txtMasterKey.Password)));
            sgMasterKey.Widgets.ForEach(PasswordControlSensitive);
        }

        private void PasswordControlSensitive(Widget widget)
        {
            // Enabled exactly when the encrypted-file target is selected.
            widget.Sensitive = radFileWithEncryption.Active;
        }
    }
}
