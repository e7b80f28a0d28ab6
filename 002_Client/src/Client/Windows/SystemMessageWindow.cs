/*
 * Shows a given message in a read-only text view, and OK hides the dialog without sending a
 * response.
 */
using Gtk;
using Client.Helpers;
using Builder = Gtk.Builder;

namespace Client.Windows
{
    public class SystemMessageWindow : BaseModalDialog
    {
        #region Fields

        [Builder.Object] private readonly TextView txtMessage;

        #endregion

        #region Constructors

        public SystemMessageWindow(string message) : this(message, BuilderHelper.CreateBuilder())
        {
        }

        private SystemMessageWindow(string message, Builder builder) : base(builder.GetRawOwnedObject("SystemMessageWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            txtMessage.Buffer.Text = message;
        }

        #endregion

        private void OnOk(object sender, System.EventArgs args)
        {
            Hide();
        }
    }
}
