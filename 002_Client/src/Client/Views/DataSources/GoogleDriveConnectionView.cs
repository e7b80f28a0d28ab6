/*
 * Edits a Google Drive connection data source in a GTK form. The constructor loads the source into
 * the widgets, Save writes them back and ValidateDataSource requires a name and filename. Account
 * validation is held as a refresh token in a field: OnValidateGoogleDrive obtains it,
 * OnClearValidation drops it, and it reaches the data source only when Save runs. SetControlStates
 * derives the validate and clear buttons, the status text and the master key sensitivity from that
 * token and the checkbox.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using System;

namespace Client.Views.DataSources
{
    public class GoogleDriveConnectionView : BaseDataSourceView
    {
         #region Fields

#pragma warning disable 169, 649
        [Builder.Object] private readonly Image imgGeneral;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Entry txtGoogleUsername;
        [Builder.Object] private readonly Entry txtMasterKey;
        [Builder.Object] private readonly Entry txtFilename;
        [Builder.Object] private readonly Button butValidateGoogleDrive;
        [Builder.Object] private readonly Button butClearValidation;
        [Builder.Object] private readonly CheckButton chkAlwaysAskMasterKey;
        [Builder.Object] private readonly Label lblAccountStatus;
        [Builder.Object] private readonly Label lblMasterKey;
#pragma warning restore 169, 649

        /// <summary>
        /// Token from the last validation, null or empty when unvalidated; until Save, it rather
        /// than the data source drives the form's validation state.
        /// </summary>
        private string refreshToken;
        #endregion

        public GoogleDriveConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder())
        {
        }

        private GoogleDriveConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            // Must run first because it fills the [Builder.Object] fields that every later step
            // uses.
            builder.Autoconnect(this);

            //Important to set ConnectionDataSource before calling any method
            ConnectionDataSource = dataSource;

            // With no data source the view is left untranslated and unloaded.
            if (ConnectionDataSource == null)
            {
                return;
            }

            BuilderHelper.Translate(this);

            if (isReadOnly)
            {
                BuilderHelper.SetReadOnly(this);
            }

            LoadDataSource(ConnectionDataSource);
        }

        public override DataSourceType DataSourceType => DataSourceType.GoogleDrive;

        #region Base Methods

        public override void Save()
        {
            base.Save();

            // Data sources of any other type get only the base save.
            var dataSource = ConnectionDataSource as GoogleDriveConnectionDataSource;

            if (dataSource == null)
            {
                return;
            }
            dataSource.Name = txtName.Text;
            dataSource.Filename = txtFilename.Text;
            // The token is written even when null, so clearing validation and saving removes the
            // stored token.
            dataSource.GoogleDriveConnection.RefreshToken = refreshToken;
            dataSource.Username = txtGoogleUsername.Text;
            dataSource.PromptForMasterKeyPassword = chkAlwaysAskMasterKey.Active;
            // When the key is prompted for, an empty string is stored instead of the typed key.
            dataSource.MasterKeyPassword = !chkAlwaysAskMasterKey.Active ? txtMasterKey.Text : string.Empty;
        }

        public override bool ValidateDataSource()
        {
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            // The filename is only tested for null or empty; no path or extension check is made
            // here.
            if (string.IsNullOrEmpty(txtFilename.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheDataSourceFilenameIsRequired);
                return false;
            }

            return true;
        }

        #endregion

        #region Private Methods

        private void LoadDataSource(BaseConnectionDataSource connectionDataSource)
        {
            this.imgGeneral.Pixbuf = ImageResources.GetSectionImage(SvgNames.GoogleDrive).ToPixbuf();

            var dataSource = connectionDataSource as GoogleDriveConnectionDataSource;

            if (dataSource != null)
            {
                // Copied into the field so validation state can change in the form without
                // touching the data source before Save.
                this.refreshToken = dataSource.GoogleDriveConnection.RefreshToken;
                txtName.Text = dataSource.Name;
                txtFilename.Text = dataSource.Filename;
                txtGoogleUsername.Text = dataSource.Username;
                chkAlwaysAskMasterKey.Active = dataSource.PromptForMasterKeyPassword;
                txtMasterKey.Text = dataSource.MasterKeyPassword;
            }
            else
            {
                // New sources start unvalidated, with the master key prompt on and the key field
                // disabled.
                txtName.Text = string.Empty;
                txtFilename.Text = string.Empty;
                txtGoogleUsername.Text = string.Empty;
                chkAlwaysAskMasterKey.Active = true;
                txtMasterKey.Text = string.Empty;
            }

            SetControlStates();
        }

        private void SetControlStates()
        {
            // Exactly one of the two buttons is visible, depending on whether a token is held.
            this.butClearValidation.Visible = !string.IsNullOrEmpty(refreshToken);
            this.butValidateGoogleDrive.Visible = string.IsNullOrEmpty(refreshToken);
            // The status names the username as typed when SetControlStates last ran; editing the
            // username later does not refresh this text until another handler runs.
            this.lblAccountStatus.Text = string.IsNullOrEmpty(refreshToken)
                ? MsgResources.TheAccountNotValidatedYet
                : string.Format(MsgResources.TheAccountHasBeenValidatedShouldWorkProperly, txtGoogleUsername.Text);
            this.txtMasterKey.Sensitive = !chkAlwaysAskMasterKey.Active;
            this.lblMasterKey.Sensitive = !chkAlwaysAskMasterKey.Active;
        }
        #endregion

        #region Events

        private void OnAlwaysAskMasterKey(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnClearValidation(object sender, EventArgs args)
        {
            // Drops only the token held in the form; the data source keeps its old token until
            // Save.
            this.refreshToken = null;
            SetControlStates();
        }

        private void OnValidateGoogleDrive(object sender, EventArgs args)
        {
            // The returned value replaces any earlier token, and an empty result shows the form as
            // unvalidated again.
            this.refreshToken = GoogleDriveManager.ValidateGoogleDriveAccount();
            SetControlStates();
        }
        #endregion
    }
}
