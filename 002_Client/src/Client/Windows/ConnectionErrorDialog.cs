/*
 * Shows a connection failure message with optional exception details and, when allowed, a button
 * to go offline or stay offline; the constructor sets all of this up once from its arguments.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Client.Helpers;

namespace Client.Windows
{
    public class ConnectionErrorDialog : BaseModalDialog
    {
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butDetails;
        [Builder.Object] private readonly Button butGoOffline;
        [Builder.Object] private readonly Label lblMessage;
        [Builder.Object] private readonly TextView txtDetails;
        [Builder.Object] private readonly ScrolledWindow scrollDetails;

        public ConnectionErrorDialog(BaseConnectionDataSource connectionDataSource, string message, bool offlineModeAvailable, Exception ex = null)
            : this(connectionDataSource, message, ex, offlineModeAvailable, BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionErrorDialog(BaseConnectionDataSource connectionDataSource, string message, Exception ex, bool offlineModeAvailable, Builder builder) : 
            base(builder.GetRawOwnedObject("ConnectionErrorDialog"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            lblMessage.Text = message;
            // The label offers staying offline while the data source is going online, and going
            // offline otherwise.
            butGoOffline.Label = connectionDataSource.IsGoingOnline ? UIResources.butStayOffline : UIResources.butGoOffline;
            // All three conditions must hold; a null ex passes the type check, while a
            // UserSecurityConnectionException hides the button.
            butGoOffline.Visible = OfflineManager.OfflineModeAvailable(connectionDataSource) && offlineModeAvailable && !(ex is UserSecurityConnectionException);

            // With no exception, the details button keeps the visibility set in the UI definition.
            if (!string.IsNullOrEmpty(ex?.ToString()))
            {
                butDetails.Visible = true;
                txtDetails.Buffer.Text = ex.ToString();
            }
        }

        private void OnShowDetails(object sender, EventArgs args)
        {
            scrollDetails.Visible = !scrollDetails.Visible;
            // Collapsing the details resizes the window back to its default size so it shrinks
            // again.
            if (!scrollDetails.Visible) Resize(DefaultWidth, DefaultHeight);
        }
    }
}
