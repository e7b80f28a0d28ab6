/*
 * Asks whether to add a new item beneath the given connection or as a separate new entry, showing
 * the connection's name and large image. Each button answers the dialog with its own response and
 * then hides it, so the caller tells the choices apart by the result.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Windows
{
    public class AddEntryAsChildWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Image imgConnectionImage;
        [Builder.Object] private readonly Label lblMessage;

        public AddEntryAsChildWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private AddEntryAsChildWindow(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("AddEntryAsChildWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            lblMessage.Text = string.Format(MsgResources.PleaseChooseEitherToCreateASubConnectionOfXOrANewSession, connection.Name);
            imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
        }

        private void OnCancel(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnNewEntry(object sender, System.EventArgs args)
        {
            // Reject here stands for creating a new entry, not for dismissing the dialog; only
            // Cancel dismisses.
            this.Respond(ResponseType.Reject);
            this.Hide();
        }

        private void OnNewSubConnection(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Accept);
            this.Hide();
        }
    }
}
