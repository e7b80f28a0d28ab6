/*
 * Lists Hub user services by name and URL and returns the one the user picks. OK is enabled only
 * while a row is selected, and activating a row presses OK only in that state.
 */
using System;
using Client.Helpers;
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows.Select
{
    public class SelectHubDataSourceWindow : BaseModalDialog
    {
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_URL = 1;
        /// <summary>
        /// Column holding the UserService object itself, which the constructor appends third.
        /// </summary>
        private const int MODEL_COLUMN_ACCOUNT = 2;

        [Builder.Object] private readonly TreeView listHub;
        [Builder.Object] private readonly ListStore storeHub;
        [Builder.Object] private readonly Button butOk;
        
        public SelectHubDataSourceWindow(UserService[] userServices) : this(userServices, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/Select/SelectHubDataSourceWindow.cs"))
        { }

        private SelectHubDataSourceWindow(UserService[] userServices, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // View columns 0 and 1 show name and URL, in the same order the constructor appends
            // the values.
            listHub.Columns[0].Title = UIResources.lblName;
            listHub.Columns[1].Title = UIResources.lblUrl;

            // A null array leaves the list empty, although the titles above are still set.
            if (userServices == null) return;

            foreach (var service in userServices)
            {
                storeHub.AppendValues(service.Name, service.Url, service);
            }
        }

        public UserService SelectedHub
        {
            get
            {
                ITreeModel model;
                TreeIter iter;

                // Null when no row is selected or when the stored object is not a UserService.
                return listHub.Selection.GetSelected(out model, out iter)
                    ? model.GetValue(iter, MODEL_COLUMN_ACCOUNT) as UserService
                    : null;
            }
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            butOk.Sensitive = SelectedHub != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            // Activating a row acts as OK only when a hub is selected.
            if (butOk.Sensitive) butOk.Click();
        }
    }
}
