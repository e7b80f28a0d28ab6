/*
 * Shows backup data source names in a flat list and lets the user pick one or add a new name. The
 * constructor leaves the list empty, so the caller fills it by calling LoadDataSources.
 * SelectedDataSource reads the name in the selected row, and the OK button is enabled only while a
 * non-empty name is selected.
 */
using Gtk;
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Client.Windows.Select
{
    public class SelectRDMOBackupDataSourceWindow : BaseModalDialog
    {
        private const int MODEL_COLUMN_NAME = 0;

        [Builder.Object] private readonly TreeView listDataSource;
        [Builder.Object] private readonly ListStore storeDataSource;
        [Builder.Object] private readonly Entry txtBackupName;
        [Builder.Object] private readonly Button butCreate;
        [Builder.Object] private readonly Button butOk;

        public SelectRDMOBackupDataSourceWindow()
            : this(BuilderHelper.CreateBuilder())
        {
        }

        private SelectRDMOBackupDataSourceWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        public string SelectedDataSource
        {
            get
            {
                // With nothing selected this returns null, which keeps OK disabled.
                if (!listDataSource.Selection.GetSelected(out var iter))
                {
                    return null;
                }

                return storeDataSource.GetValue(iter, MODEL_COLUMN_NAME) as string;
            }
        }

        /// <summary>
        /// The return value reports whether GetBackupDataSources returned null (false). An empty
        /// collection still returns true, with nothing added to the list.
        /// </summary>
        public bool LoadDataSources()
        {
            var sources = RDMOManager.GetBackupDataSources();
            
            if (sources == null)
            {
                return false;
            }
            
            foreach (var row in sources)
            {
                // Names are URL-decoded before they are stored, so SelectedDataSource returns the
                // decoded form.
                storeDataSource.AppendValues(System.Web.HttpUtility.UrlDecode(row));
            }

            return true;
        }

        private void OnCreate(object sender, EventArgs args)
        {
            if (string.IsNullOrWhiteSpace(txtBackupName.Text))
            {
                return;
            }

            // The typed name is appended as it is, without decoding. It is selected before being
            // activated, so the selection handler can enable OK before the row-activated handler
            // checks it and clicks.
            var newIter = storeDataSource.AppendValues(txtBackupName.Text);
            listDataSource.Selection.SelectIter(newIter);
            listDataSource.ActivateRow(storeDataSource.GetPath(newIter), listDataSource.Columns[MODEL_COLUMN_NAME]);
        }

        private void OnBackupNameChange(object sender, EventArgs args)
        {
            // Whitespace-only names keep Create disabled, matching the guard in OnCreate.
            butCreate.Sensitive = !string.IsNullOrWhiteSpace(txtBackupName.Text);
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            butOk.Sensitive = !string.IsNullOrEmpty(SelectedDataSource);
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (butOk.Sensitive)
            {
                butOk.Click();
            }
        }
    }
}
