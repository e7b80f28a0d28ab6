/*
 * Shows a connection's credential settings (web service URL, safe name, folder, object and a
 * use-my-account flag) in a Gtk form and writes them back. The constructor wires the builder's
 * widgets, translates them, then copies values from the connection's Credentials into the widgets.
 * Save copies the widget values back in the same field mapping.
 */
using System;
using System.Windows.Forms;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(CyberArkAimCredentialResolverConnectionTypeDescriptor))]
    public class CyberArkAimCredentialSettingsView : BaseConnectionSettingsView
    {
        // The Gtk builder assigns these fields when autoconnecting
        #pragma warning disable CS0169
        [Builder.Object] private readonly CheckButton chkUseMyAccount;
        [Builder.Object] private readonly Entry txtWebServiceURL;
        [Builder.Object] private readonly Entry txtSafeName;
        [Builder.Object] private readonly Entry txtFolder;
        [Builder.Object] private readonly Entry txtObject;
        #pragma warning restore CS0169
        
        /// <summary>
        /// The connection whose Credentials the form edits; it is read once during construction and
        /// written only when Save is called.
        /// </summary>
        private readonly Connection credentialsConnection;

        public CyberArkAimCredentialSettingsView(Connection credentialsConnection) : 
            this(credentialsConnection, BuilderHelper.CreateBuilder())
        {
            
        }

        private CyberArkAimCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills the Builder.Object fields, so it must run before LoadSettings,
            // which would otherwise touch null widgets.
            builder.Autoconnect(this);
            this.Translate();
            // The connection is assigned before LoadSettings because LoadSettings reads it.
            this.credentialsConnection = credentialsConnection;
            LoadSettings();
        }

        /// <summary>
        /// Does no validation and always returns true; empty entries are stored as empty text.
        /// </summary>
        public override bool Save()
        {
            credentialsConnection.Credentials.CyberArkAimFolder = txtFolder.Text;
            credentialsConnection.Credentials.CyberArkAimObject = txtObject.Text;
            credentialsConnection.Credentials.CyberArkAimSafeName = txtSafeName.Text;
            credentialsConnection.Credentials.CyberArkAimUrl = txtWebServiceURL.Text;
            credentialsConnection.Credentials.CyberArkAimUseMyAccountSettings = chkUseMyAccount.Active;
            return true;
        }

        private void LoadSettings()
        {
            txtFolder.Text = credentialsConnection.Credentials.CyberArkAimFolder;
            txtObject.Text = credentialsConnection.Credentials.CyberArkAimObject;
            txtSafeName.Text = credentialsConnection.Credentials.CyberArkAimSafeName;
            txtWebServiceURL.Text = credentialsConnection.Credentials.CyberArkAimUrl;
            chkUseMyAccount.Active = credentialsConnection.Credentials.CyberArkAimUseMyAccountSettings;
        }

        #region Event Handler

        private void OnUseMyCredentials(object sender, EventArgs args)
        {
        }

        #endregion
    }
}
