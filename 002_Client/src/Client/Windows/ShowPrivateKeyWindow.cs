/*
 * Shows private key text in a text view, read and written through PrivateKeyData, and can copy it
 * to the clipboard.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Builder = Gtk.Builder;

// ReSharper disable once CheckNamespace
namespace Client.Windows
{
    public class ShowPrivateKeyWindow : BaseModalDialog
    {
        [Builder.Object] private readonly TextView txtPrivateKeyData;
        
        public ShowPrivateKeyWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        private ShowPrivateKeyWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        public string PrivateKeyData
        {
            // Both accessors go through the text view's buffer, so edits made in the view are what
            // the getter returns.
            get => this.txtPrivateKeyData.Buffer.Text;
            set => this.txtPrivateKeyData.Buffer.Text = value;
        }

        private void OnCopy(object sender, System.EventArgs args)
        {
            // The confirmation appears only when ClipboardManager.Copy reports success; otherwise
            // nothing is shown.
            if (ClipboardManager.Copy(this.PrivateKeyData, true))
                UIManager.ShowMessage(MsgResources.PrivateKeyCopiedToClipboard);
        }
    }
}
