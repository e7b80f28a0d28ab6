/*
 * Binds a GTK builder form to a personal hub data source, loading its name, user name and server
 * into entries, checking the required fields and writing them back on Save. The server entry and
 * the last notebook page are available only on a development computer. The create-account link
 * runs the application's account-creation action.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.DataSources
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class HubPersonalConnectionView : BaseDataSourceView
    {
#pragma warning disable 0649
        [Builder.Object] private readonly Image imgGeneral;
        [Builder.Object] private readonly Image imgAdvanced;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly LinkButton lnkCreateAccount;
        [Builder.Object] private readonly Entry txtServer;
        [Builder.Object] private readonly Notebook notebook;

        public override DataSourceType DataSourceType
        {
            get { return DataSourceType.HubPersonal; }
        }


        public HubPersonalConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly) : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder())
        {
        }

        private HubPersonalConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            // Autoconnect must run first so the builder-bound fields are set before they are read
            // below.
            builder.Autoconnect(this);

            ConnectionDataSource = dataSource;
            // With no data source the view keeps its untranslated, empty widgets.
            if (ConnectionDataSource == null)
            {
                return;
            }

            BuilderHelper.Translate(this);

            if (isReadOnly)
            {
                BuilderHelper.SetReadOnly(this);
            }

            if (!SystemService.IsDevelopmentComputer)
            {
                // Elsewhere the last notebook page is removed.
                notebook.RemovePage(notebook.NPages - 1);
            }

            lnkCreateAccount.Uri = "https://cloudvendor.example/cloud/account/create";

            LoadDataSource(ConnectionDataSource);
        }

        public override void Save()
        {
            base.Save();

            if (!(ConnectionDataSource is HubPersonalConnectionDataSource dataSource))
            {
                return;
            }

            //Detect if cache will be dirty even before save.
            dataSource.IsOfflineCacheDirty = dataSource.IsOfflineCacheDirty || IsOfflineCacheDirty(dataSource);

            dataSource.Name = txtName.Text;
            dataSource.UserName = txtUsername.Text;
            // The server is stored as typed, without trimming.
            dataSource.Server = txtServer.Text;
        }

        public override bool ValidateDataSource()
        {
            // The user name is checked before the data source name, so when both are empty only
            // the user name message is shown.
            if (string.IsNullOrWhiteSpace(txtUsername.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            return true;
        }

        private bool IsOfflineCacheDirty(HubPersonalConnectionDataSource dataSource)
        {
            return false;
        }

        private void LoadDataSource(BaseConnectionDataSource connectionDataSource)
        {
            imgGeneral.Pixbuf = ImageResources.GetSectionImage(SvgNames.HubPersonal).ToPixbuf();
            imgAdvanced.Pixbuf = ImageResources.GetSectionImage(SvgNames.HubPersonal).ToPixbuf();

            if (connectionDataSource is HubPersonalConnectionDataSource dataSource)
            {

                txtName.Text = dataSource.Name;
                txtUsername.Text = dataSource.UserName;
                txtServer.Text = dataSource.Server;
            }
            else
            {
                // A source of another type clears only the name; the user name and server keep
                // their builder values.
                txtName.Text = string.Empty;
            }

            SetControlStates();
        }

        private void SetControlStates()
        {
            // Outside a development computer the server entry stays disabled.
            txtServer.Sensitive = SystemService.IsDevelopmentComputer;
        }

        /// <summary>
        /// ConnectBefore runs this handler ahead of GTK's default activate-link handling.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnCreateAccount(object sender, ActivateLinkArgs args)
        {
            ActionManager.CreateRDMOAccount();
        }
    }
}
