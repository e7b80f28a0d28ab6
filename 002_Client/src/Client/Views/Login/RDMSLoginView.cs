/*
 * Modal login prompt whose settings are plain properties. The caller sets them, calls
 * SetControlStates to push them into the widgets, then shows the dialog. OK copies the entered
 * username and password back into the properties before responding. No cancel handler is defined
 * here, so on other responses the properties keep the caller's values. A toggle button flips
 * password visibility and swaps its icon.
 */
using System;

using Client.Helpers;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Properties = Daldevel.RemoteDesktopManager.Properties;

namespace Client.Views.Login
{
    public class RDMSLoginView : BaseModalDialog
    {
        [Builder.Object] readonly Button butGoOffline;
        [Builder.Object] readonly Button butOk;
        [Builder.Object] readonly Image imgLogo;
        [Builder.Object] readonly Image imgShowPassword;
        [Builder.Object] readonly Label lblTitle;
        [Builder.Object] readonly Entry txtUsername;
        [Builder.Object] readonly Entry txtPassword;

        private bool showGoOffline;

        public RDMSLoginView () : this (BuilderHelper.CreateBuilder ())
        {
        }

        private RDMSLoginView (Builder builder) : base (builder.GetRawOwnedObject ("RDMSLoginWindow"))
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);

            // Starts with the icon that the toggle uses for hidden text.
            imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
        }

        public bool CanChangeUser { get; set; }

        public bool IsOfflinePrompt { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Reads true only when the flag is set and offline mode is available for the current data
        /// source; availability is rechecked on every read.
        /// </summary>
        public bool ShowGoOffline {
            get => showGoOffline && OfflineManager.OfflineModeAvailable (DataSourceManager.DataSource, true);
            set => showGoOffline = value;
        }

        public bool UnlockMode { get; set; }

        public void SetControlStates ()
        {
            // Unlock mode hides Go Offline even when ShowGoOffline is true.
            butGoOffline.Visible = ShowGoOffline && !UnlockMode;

            butOk.Label = UnlockMode ? Daldevel.RemoteDesktopManager.Properties.UIResources.butUnlock : Daldevel.RemoteDesktopManager.Properties.UIResources.butOk;

            // controls population
            txtUsername.Text = Username;
            // When CanChangeUser is false, the username is shown but cannot be edited.
            txtUsername.Sensitive = CanChangeUser;

            txtPassword.Text = Password;

            imgLogo.Pixbuf = IsOfflinePrompt ? ImageResources.RibbonGoOfflineLarge : ImageResources.DataSourceDPSLarge;
            lblTitle.Text = IsOfflinePrompt ? Daldevel.RemoteDesktopManager.Properties.UIResources.FrmOfflineSecurity_WizardTitle : Daldevel.RemoteDesktopManager.Properties.UIResources.FrmRDMSLogin_WizardTitle;
        }

        private void OnOk (object sender, EventArgs args)
        {
            Username = txtUsername.Text;
            Password = txtPassword.Text;

            Respond (ResponseType.Ok);
            Hide ();
        }

        private void TogglePasswordVisibility (object sender, EventArgs args)
        {
            txtPassword.Visibility = !txtPassword.Visibility;
            // Visible text gets the view-password icon, and hidden text gets the plain view icon.
            imgShowPassword.Pixbuf = txtPassword.Visibility ? ImageResources.RibbonViewPasswordSmall : ImageResources.RibbonViewSmall;
        }
    }
}
