/*
 * Binds a GTK builder form to a hub connection data source. The constructor loads the source's
 * name, user name, host and auto-refresh interval into the widgets, ValidateDataSource checks the
 * required fields, and Save writes the values back. The host entry is editable only on a
 * development computer; elsewhere it is filled by the browse handler, which signs in with the
 * typed user name, fetches that user's hubs and lets one be picked in a dialog. SetControlStates
 * keeps the dependent widgets in step with the auto-refresh check box and runs after each load and
 * each toggle.
 */
using System;
using Client.Helpers;
using Client.Windows.Select;
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.DataSources
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class HubConnectionView : BaseDataSourceView
    {
#pragma warning disable 0649
        /// <summary>
        /// Autoconnect fills these readonly fields from the builder objects of the same names, so
        /// the compiler's never-assigned warning is switched off above.
        /// </summary>
        [Builder.Object] private readonly Image imgGeneral;
        [Builder.Object] private readonly Image imgAdvanced;
        [Builder.Object] private readonly Label lblSec;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtHost;
        [Builder.Object] private readonly CheckButton chkAutoRefresh;
        [Builder.Object] private readonly SpinButton sbAutoRefresh;
        [Builder.Object] private readonly Notebook notebook;
        public override DataSourceType DataSourceType
        {
            get { return DataSourceType.Hub; }
        }

        public HubConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly) : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// The builder is created once and passed in, so the base class receives the "MainView"
        /// root and Autoconnect binds the fields and handlers from that same builder.
        /// </summary>
        private HubConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);

            ConnectionDataSource = dataSource;
            // With no data source the view keeps its untranslated, empty widgets and never runs
            // SetControlStates.
            if (ConnectionDataSource == null)
            {
                return;
            }

            BuilderHelper.Translate(this);

            // Read-only mode is applied after translation and before the widgets are filled.
            if (isReadOnly)
            {
                BuilderHelper.SetReadOnly(this);
            }

            LoadDataSource(ConnectionDataSource);
        }

        public override void Save()
        {
            base.Save();

            if (!(ConnectionDataSource is HubConnectionDataSource dataSource))
            {
                return;
            }

            //Detect if cache will be dirty even before save.
            dataSource.IsOfflineCacheDirty = dataSource.IsOfflineCacheDirty || IsOfflineCacheDirty(dataSource);

            dataSource.Name = txtName.Text;
            dataSource.UserName = txtUsername.Text;
            dataSource.HubHost = txtHost.Text.Trim();
            // Saving always turns this flag on, whatever it held before.
            dataSource.UseDefaultDaldevelOnlineCredentials = true;

            // An unchecked box stores 0; a checked box with the spin button at 30 stores 30.
            // LoadDataSource reads 0 back as unchecked.
            dataSource.AutoRefreshInterval = chkAutoRefresh.Active ? (int)sbAutoRefresh.Value : 0;
        }

        public override bool ValidateDataSource()
        {
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheDatabaseNameIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtUsername.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return false;
            }

            // The trimmed host is written back into the entry, so a host of only spaces becomes
            // empty and fails the check below.
            txtHost.Text = txtHost.Text.Trim();
            if (string.IsNullOrWhiteSpace(txtHost.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheHostIsRequired);
                return false;
            }

            return true;
        }

        private bool IsOfflineCacheDirty(HubConnectionDataSource dataSource)
        {
            return false;
        }

        private void LoadDataSource(BaseConnectionDataSource connectionDataSource)
        {
            imgGeneral.Pixbuf = ImageResources.GetSectionImage(SvgNames.Hub).ToPixbuf();
            imgAdvanced.Pixbuf = ImageResources.GetSectionImage(SvgNames.Hub).ToPixbuf();

            if (connectionDataSource is HubConnectionDataSource dataSource)
            {

                txtName.Text = dataSource.Name;
                txtUsername.Text = dataSource.UserName;

                chkAutoRefresh.Active = dataSource.AutoRefreshInterval != 0;
                sbAutoRefresh.Value = dataSource.AutoRefreshInterval;

                txtHost.Text = dataSource.HubHost;
            }
            else
            {
                // A source of another type clears only the name and host; the user name and
                // auto-refresh widgets keep their builder defaults.
                txtName.Text = string.Empty;
                txtHost.Text = string.Empty;
            }

            SetControlStates();
        }

        private void SetControlStates()
        {
            // On other computers the host can only be set through the browse handler.
            txtHost.IsEditable = SystemService.IsDevelopmentComputer;

            // The spin button and its seconds label are enabled only while auto-refresh is
            // checked.
            sbAutoRefresh.Sensitive = chkAutoRefresh.Active;
            lblSec.Sensitive = chkAutoRefresh.Active;
        }

        private void OnAutoRefreshToggle(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnBrowseHost(object sender, EventArgs args)
        {
            if (string.IsNullOrWhiteSpace(txtUsername.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheUserNameIsRequired);
                return;
            }

            // The wait progress is hidden on every exit: in both catch blocks and in the finally
            // block after the dialog.
            UIManager.ShowWaitProgress(MsgResources.LoadingDataSourceList);
            UserService[] hubs;
            try
            {
                var webApiClient = new RDMOWebApiClient(new RDMOManager.CloudManagerWrapper());
                // A user cancel ends the browse quietly; any other failure (a refused sign-in)
                // closes the wait progress and propagates to the error handling.
                webApiClient.Login(txtUsername.Text, null, true, UIResources.lblApplication);
                // A cancelled sign-in is turned into UserCancelConnectionException so the first
                // catch logs it silently and returns.
                if (webApiClient.UserCanceled)
                {
                    throw new UserCancelConnectionException();
                }

                var userHubsResult = webApiClient.WebClient.GetHubs();

                // hubs is null when the call returns no result; it is passed to the dialog as it
                // is.
                hubs = userHubsResult?.Data;
            }
            catch (UserCancelConnectionException exception)
            {
                LogManager.LogSilentError(exception);
                UIManager.HideWaitProgress();
                return;
            }
            catch
            {
                UIManager.HideWaitProgress();
                throw;
            }

            var dialog = new SelectHubDataSourceWindow(hubs);
            try
            {
                if (dialog.Run() != (int)ResponseType.Ok)
                {
                    return;
                }

                // Only an OK response replaces the host; any other response leaves the entry
                // unchanged.
                txtHost.Text = dialog.SelectedHub.Url;
            }
            finally
            {
                dialog.Destroy();
                UIManager.HideWaitProgress();
            }

        }
    }
}
