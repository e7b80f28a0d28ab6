/*
 * Asks for a private key passphrase in a modal dialog and exposes the typed text as Passphrase.
 * Open answers Ok and Cancel answers Cancel. Both hide the dialog rather than destroy it, so the
 * caller can still read Passphrase after the response.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
    public class PrivateKeyPassphraseWindow : BaseModalDialog
    {
#pragma warning disable CS0649
#pragma warning disable CS0169

        [Builder.Object] private readonly Entry txtPassphrase;

        public PrivateKeyPassphraseWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        private PrivateKeyPassphraseWindow(Builder builder) : base(builder.GetRawOwnedObject("PrivateKeyPassphraseWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        /// <summary>
        /// Reads the entry live, so the value is whatever is typed when read.
        /// </summary>
        public string Passphrase => txtPassphrase.Text;

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOpen(object sender, EventArgs args)
        {
            Respond(ResponseType.Ok);
            Hide();
        }
    }
}
