/*
 * Edits the auto-fill and authentication options in a web connection's Web settings, as one page
 * inside the web browser settings notebook. The constructor loads the widgets, copies the stored
 * values in and keeps the connection, so Save can later write the controls back without a
 * parameter. The parent view calls OnAuthenticationModeChanged so that only the controls for the
 * chosen mode are shown.
 */
using System;
using Gtk;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.ConnectionSettings.WebBrowserConnectionSettings
{
    public class WebBrowserAuthenticationSettingsView : Box, ISettingPage
    {
        /// <summary>
        /// Held from construction because ISettingPage.Save takes no connection argument.
        /// </summary>
        private readonly Connection connection;

        #region members

        [Builder.Object] private readonly CheckButton chkAutofillDelay;
        [Builder.Object] private readonly CheckButton chkAutoFillLogin;
        [Builder.Object] private readonly CheckButton chkAutoSubmit;
        [Builder.Object] private readonly CheckButton chkUrlEncodeBasicAuthentication;
        [Builder.Object] private readonly SpinButton sbAutoFillDelay;

        #endregion

        public WebBrowserAuthenticationSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private WebBrowserAuthenticationSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            chkAutoFillLogin.Active = connection.Web.AutoFillLogin;

            chkAutofillDelay.Active = connection.Web.EnableAutoFillDelay;
            // The delay spin is only editable while the delay checkbox is on; OnAutoFillDelay
            // keeps the two in step afterwards.
            sbAutoFillDelay.Sensitive = chkAutofillDelay.Active;
            sbAutoFillDelay.Value = connection.Web.AutoFillDelay;

            chkAutoSubmit.Active = connection.Web.AutoSubmit;
            chkUrlEncodeBasicAuthentication.Active = connection.Web.UrlEncodeBasicAuthentication;
        }

        /// <summary>
        /// AutoFillBrowser shows the delay controls and hides URL encoding, and BasicAuthentication
        /// does the opposite. Any other mode leaves visibility as it was.
        /// </summary>
        public void OnAuthenticationModeChanged(WebBrowserAuthenticationMode newMode)
        {
            switch (newMode)
            {
                case WebBrowserAuthenticationMode.AutoFillBrowser:
                    chkUrlEncodeBasicAuthentication.Visible = false;
                    chkAutofillDelay.Visible = true;
                    sbAutoFillDelay.Visible = true;
                    break;

                case WebBrowserAuthenticationMode.BasicAuthentication:
                    chkUrlEncodeBasicAuthentication.Visible = true;
                    chkAutofillDelay.Visible = false;
                    sbAutoFillDelay.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Always returns true. The delay value is stored even when its checkbox is off, and hidden
        /// controls are saved too.
        /// </summary>
        public bool Save()
        {
            connection.Web.AutoFillLogin = chkAutoFillLogin.Active;

            connection.Web.EnableAutoFillDelay = chkAutofillDelay.Active;
            connection.Web.AutoFillDelay = sbAutoFillDelay.ValueAsInt;

            connection.Web.AutoSubmit = chkAutoSubmit.Active;
            connection.Web.UrlEncodeBasicAuthentication = chkUrlEncodeBasicAuthentication.Active;

            return true;
        }

        #region Events

        /// <summary>
        /// Keeps the delay spin's sensitivity in step with its checkbox after construction.
        /// </summary>
        private void OnAutoFillDelay(object sender, EventArgs args)
        {
            sbAutoFillDelay.Sensitive = chkAutofillDelay.Active;
        }

        #endregion
    }
}
