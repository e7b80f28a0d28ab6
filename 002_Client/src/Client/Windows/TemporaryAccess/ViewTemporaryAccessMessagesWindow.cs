/*
 * A read-only modal dialog that shows the request message and authorization message of a temporary
 * access request in two text views from the builder's MainWidget.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Gtk;

namespace Client.Windows.TemporaryAccess
{
    public class ViewTemporaryAccessMessagesWindow : BaseModalDialog 
    {
#pragma warning disable 649
        [Builder.Object] private readonly TextView txtRequestMessage;
        [Builder.Object] private readonly TextView txtAuthorizationMessage;
#pragma warning restore 649

        public ViewTemporaryAccessMessagesWindow(AccessRequestEntity request) : this(request, BuilderHelper.CreateBuilder())
        {
        }

        private ViewTemporaryAccessMessagesWindow(AccessRequestEntity request, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect must come before the buffer assignments, because the text views are null
            // until it binds them.
            builder.Autoconnect(this);
            this.Translate();

            txtRequestMessage.Buffer.Text = request.RequestMessage;
            txtAuthorizationMessage.Buffer.Text = request.AuthorizationMessage;
        }
    }
}
