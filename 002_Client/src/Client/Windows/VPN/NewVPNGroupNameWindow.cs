/*
 * Asks for a VPN group name. VPNGroupName reads and writes the entry directly, and the OK button
 * is enabled only while the entry holds non-blank text.
 */
using Client.Helpers;
using Gtk;
using System;

namespace Client.Windows.VPN
{
    public class NewVPNGroupNameWindow : BaseModalDialog
    {
        #region Builder

        [Builder.Object] private readonly Entry txtTextValue;
        [Builder.Object] private readonly Button butOk;

        #endregion

        #region Constructors

        public NewVPNGroupNameWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        private NewVPNGroupNameWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        #endregion
        #region Public Properties

        public string VPNGroupName
        {
            get => txtTextValue.Text;
            set => txtTextValue.Text = value;
        }
        #endregion

        #region Event Handlers

        private void OnChange(object sender, System.EventArgs args)
        {
            // Trims before testing, so text made only of spaces, such as "   ", keeps OK disabled.
            this.butOk.Sensitive = !string.IsNullOrEmpty(this.txtTextValue.Text.Trim());
        }
        #endregion

    }
}
