/*
 * Modal dialog that asks for a template name. OK or Cancel emits the matching response and hides
 * the window, and the caller then reads the typed name from Value.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;

namespace Client.Windows.PasswordGenerator
{
    public class PasswordGeneratorSaveTemplateWindow : BaseModalDialog
    {
        #region Private Fields

        [Builder.Object] private readonly Image imgTemplate;
        [Builder.Object] private readonly Entry txtName;

        #endregion

        #region Constructors

        public PasswordGeneratorSaveTemplateWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        private PasswordGeneratorSaveTemplateWindow(Builder builder) : base(builder.GetRawOwnedObject("PasswordGeneratorSaveTemplateWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            imgTemplate.Pixbuf = (Gdk.Pixbuf)ImageResources.ApplicationSmall;
        }

        #endregion

        #region Properties

        public string Value
        {
            // Reads the entry at access time, which still works after the dialog is hidden. It can
            // be empty, because OK does not check for text.
            get => this.txtName.Text;
        }

        #endregion

        #region Protected & Private Methods

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        #endregion
    }
}
