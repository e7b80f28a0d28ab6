/*
 * Three-button question dialog. The message is always set, while the icon, the informative line
 * and the button captions replace the builder's defaults only when given. Each button emits Yes,
 * No or Cancel and hides the dialog so the caller can act on the response.
 */
using Client.Helpers;
using Gtk;
using System;

namespace Client.Windows
{
    public class YesNoCancelMessageDialog : BaseModalDialog
    {
        #region Private Fields

        [Builder.Object] private readonly Button butYes;
        [Builder.Object] private readonly Button butNo;
        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly Image imgDialog;
        [Builder.Object] private readonly Label lblMessage;
        [Builder.Object] private readonly Label lblInformative;

        #endregion

        #region Constructors

        public YesNoCancelMessageDialog(Daldevel.Drawing.Image image, string message, string yesText, string noText,
            string cancelText, string informativeText = null) : this
            (image, message, yesText, noText, cancelText, informativeText, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// The short form passes null captions, which keep the builder's labels, and an empty
        /// informative text, which leaves the informative label as the builder defines it.
        /// </summary>
        public YesNoCancelMessageDialog(Daldevel.Drawing.Image image, string message)
            : this(image, message, null, null, null, string.Empty, BuilderHelper.CreateBuilder())
        {
        }

        private YesNoCancelMessageDialog(Daldevel.Drawing.Image image, string message, string yesText, string noText,
            string cancelText, string informativeText, Builder builder) : base(builder.GetRawOwnedObject("YesNoCancelMessageDialog"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // A null image keeps the icon from the builder file.
            if (image != null)
            {
                imgDialog.Pixbuf = (Gdk.Pixbuf)image;
            }

            lblMessage.Text = message;
            // The informative label is made visible only for non-empty text; null and empty both
            // leave it untouched.
            if (!string.IsNullOrEmpty(informativeText))
            {
                lblInformative.Visible = true;
                lblInformative.Text = informativeText;
            }
            // Each caption is replaced only when it is not null, so an empty string does set an
            // empty label.
            if (yesText != null)
                butYes.Label = yesText;
            if (noText != null)
                butNo.Label = noText;
            if (cancelText != null)
                butCancel.Label = cancelText;
        }

        #endregion

        #region Protected & Private Methods

        private void OnYes(object sender, EventArgs args)
        {
            Respond(ResponseType.Yes);
            Hide();
        }

        private void OnNo(object sender, EventArgs args)
        {
            Respond(ResponseType.No);
            Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        #endregion
    }
}
