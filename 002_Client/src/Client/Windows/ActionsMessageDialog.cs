/*
 * Shows a modal message with an optional image and one button per caption, added in the order
 * given. Clicking a button answers the dialog with that button's index as the response and then
 * hides the dialog.
 */
using Client.Helpers;
using Gtk;
using System;

namespace Client.Windows
{
    public class ActionsMessageDialog : BaseModalDialog
    {
        [Builder.Object]
        readonly Gtk.Image imgDialog;

        [Builder.Object]
        readonly Label lblMessage;

        [Builder.Object]
        readonly ButtonBox buttonBox;

        public ActionsMessageDialog(Daldevel.Drawing.Image image, string message, params string[] buttons) : this(image, message, buttons, BuilderHelper.CreateBuilder())
        {
        }

        ActionsMessageDialog(Daldevel.Drawing.Image image, string message, string[] buttons, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Without an image, the image widget keeps whatever the builder set.
            if (image != null)
            {
                this.imgDialog.Pixbuf = (Gdk.Pixbuf)image;
            }
            this.lblMessage.Text = message ?? String.Empty;

            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = new Button("but" + i)
                {
                    Label = buttons[i],
                    Visible = true
                };

                // The index is copied on each pass so that every handler keeps its own value. For
                // captions "Yes" and "No", clicking "No" responds with 1.
                int response = i;
                button.Clicked += (sender, args) =>
                {
                    this.Respond(response);
                    this.Hide();
                };

                this.buttonBox.Add(button);
            }
        }
    }
}
