/*
 * A modal dialog that either picks an existing backup name from a list or takes a new name typed
 * by the user. The constructor shows the given names in the tree store and disables the select
 * button when there are none. Creating sets a flag and then clicks select, so both paths end in
 * the same Accept response. BackupDataSourceName then returns the typed text when the flag is set,
 * and otherwise the selected name, or null with no selection.
 */
using Gdk;
using Gtk;
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Client.Windows.Select
{
    public class OnlineBackupSelectorWindow : BaseModalDialog
    {
        #region Fields

        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly Button butSelect;
        [Builder.Object] private readonly Button butCreate;
        [Builder.Object] private readonly Entry txtNewBackup;
        [Builder.Object] private readonly Image imgOnlineBackup;
        [Builder.Object] private readonly TreeView treeView;
        [Builder.Object] private readonly TreeStore backupStore;

        private readonly string[] backupDataSources;
        /// <summary>
        /// Set only by the create handler, and never reset, for the life of the dialog.
        /// </summary>
        private bool isNewBackup;
        #endregion

        #region Constructors

        public OnlineBackupSelectorWindow(string[] backupDataSources) : this(backupDataSources, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/OnlineBackupSelectorWindow.cs"))
        {
        }

        private OnlineBackupSelectorWindow(string[] backupDataSources, Builder builder) : base(builder.GetRawOwnedObject("OnlineBackupSelectorWindow"))
        {
            builder.Autoconnect(this);
            this.Translate();

            imgOnlineBackup.Pixbuf = ImageResources.RibbonRDMOBackupLarge;
            this.backupDataSources = backupDataSources;

            // Select starts disabled when no names are given.
            if (backupDataSources.IsEmpty())
            {
                butSelect.Sensitive = false;
            }

            this.BuildTreeView();
        }
        #endregion

        #region Properties

        private string SelectedBackupName
        {
            get
            {
                // Reads column 0 of the selected row, or gives null when nothing is selected.
                if (this.treeView.Selection.GetSelected(out var model, out var iter))
                {
                    return model.GetValue(iter, 0).ToString();
                }

                return null;
            }
        }

        private string CreatedBackupName => this.txtNewBackup.Text;

        /// <summary>
        /// Once create has been used, the typed text is returned even if a row is also selected.
        /// </summary>
        public string BackupDataSourceName => this.isNewBackup ? CreatedBackupName : SelectedBackupName;

        #endregion

        #region Private Methods

        private void BuildTreeView()
        {
            foreach (var item in this.backupDataSources)
            {
                // Names are appended as top-level rows, in the order given.
                this.backupStore.AppendValues(item);
            }
        }

        #endregion

        #region Events

        private void OnNewBackupChange(object sender, EventArgs args)
        {
            // Create is enabled only while the entry holds non-whitespace text; clearing the entry
            // disables it again.
            this.butCreate.Sensitive = !string.IsNullOrWhiteSpace(CreatedBackupName);
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnCreate(object sender, EventArgs args)
        {
            this.isNewBackup = true;
            // The flag must be set before the click, because the select handler's Accept response
            // is what callers react to.
            this.butSelect.Click();
        }

        private void OnSelect(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Accept);
            this.Hide();
        }

        private void OnRowSelected(object sender, RowActivatedArgs args)
        {
            // Activating a row accepts it the same way as the select button.
            this.butSelect.Click();
        }

        private void OnCreateBackupCompleted(object sender, EventArgs args)
        {
            // Acts only while create is enabled, so a blank name is never accepted through this
            // handler.
            if (this.butCreate.Sensitive)
            {
                this.butCreate.Click();
            }
        }
        #endregion
    }
}
