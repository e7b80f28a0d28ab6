/*
 * A modal dialog that either chooses an existing data source name from a list or accepts a new
 * name typed into an entry. The constructor appends the given names to the tree store and disables
 * the select button if none were given. The create handler sets isNewDataSource and clicks select,
 * so new and existing names share one Accept response. DataSourceInfoName then returns the typed
 * text if that flag is set, and otherwise the selected row's name, or null without a selection.
 */
using System;
using Gdk;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Client.Windows.Select
{
    public class OnlineDriveSelectorWindow : BaseModalDialog
    {
        #region Fields

        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly Button butSelect;
        [Builder.Object] private readonly Button butCreate;
        [Builder.Object] private readonly Entry txtNewDataSource;
        [Builder.Object] private readonly Image imgOnlineDataSource;
        [Builder.Object] private readonly TreeView treeView;
        [Builder.Object] private readonly TreeStore dataSourceStore;

        private readonly string[] dataSourcesInfos;
        /// <summary>
        /// Set by the create handler and never cleared while the dialog lives.
        /// </summary>
        private bool isNewDataSource;
        #endregion

        #region Constructors

        public OnlineDriveSelectorWindow(string[] dataSourcesInfos) : this(dataSourcesInfos, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/OnlineDriveSelectorWindow.cs"))
        {
        }

        private OnlineDriveSelectorWindow(string[] dataSourcesInfos, Builder builder) : base(builder.GetRawOwnedObject("OnlineDriveSelectorWindow"))
        {
            builder.Autoconnect(this);
            this.Translate();

            // The header image is looked up by a name built from a fixed prefix and a constant.
            imgOnlineDataSource.Pixbuf = ImageResources.GetLargeImage("Ribbon" + SvgNames.DOD);
            
            this.dataSourcesInfos = dataSourcesInfos;

            // Without existing names, select starts disabled.
            if (dataSourcesInfos.IsEmpty())
            {
                butSelect.Sensitive = false;
            }

            this.BuildTreeView();
        }
        #endregion

        #region Properties

        /// <summary>
        /// After create, the entry text is returned even when a row is still selected.
        /// </summary>
        public string DataSourceInfoName => this.isNewDataSource ? CreatedDriveName : SelectedDataSource;

        private string SelectedDataSource
        {
            get
            {
                if (this.treeView.Selection.GetSelected(out var model, out var iter))
                {
                    // Column 0 holds the name appended by BuildTreeView.
                    return model.GetValue(iter, 0).ToString();
                }
                
                return null;
            }
        }

        private string CreatedDriveName => this.txtNewDataSource.Text;

        #endregion

        #region Private Methods

        private void BuildTreeView()
        {
            foreach (var item in this.dataSourcesInfos)
            {
                // Each name becomes one top-level row, kept in the given order.
                this.dataSourceStore.AppendValues(item);
            }
        }

        #endregion

        #region Events

        private void OnNewDataSourceChange(object sender, EventArgs args)
        {
            // For example, an entry holding only spaces keeps create disabled, while "Team"
            // enables it.
            this.butCreate.Sensitive = !string.IsNullOrWhiteSpace(this.CreatedDriveName);
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnCreate(object sender, EventArgs args)
        {
            this.isNewDataSource = true;
            // The flag goes up before the click, so the Accept raised by the select handler
            // already sees the typed name.
            this.butSelect.Click();
        }

        private void OnSelect(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Accept);
            this.Hide();
        }

        private void OnRowSelected(object sender, RowActivatedArgs args)
        {
            // Activating a row behaves exactly like pressing select.
            this.butSelect.Click();
        }

        private void OnCreateDataSourceActivated(object sender, EventArgs args)
        {
            // Does nothing while the entry text is blank, since create is disabled then.
            if (this.butCreate.Sensitive)
                this.butCreate.Click();
        }

        #endregion
    }
}
