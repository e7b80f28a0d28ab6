/*
 * Asks how to export, whether credentials are included and whether a master key is used, and
 * exposes both choices as properties. The master-key entry and its visibility button are wired by
 * hand rather than through Autoconnect, and sgMasterKey groups the widgets that are enabled only
 * while chkUseMasterKey is checked.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;
using Builder = Gtk.Builder;

// ReSharper disable once CheckNamespace
namespace Client.Windows
{
    public class SelectExportModeWindow : BaseModalDialog
    {
        [Builder.Object] private readonly CheckButton chkIncludeCredentials;
        [Builder.Object] private readonly CheckButton chkUseMasterKey;
        [Builder.Object] private readonly SizeGroup sgMasterKey;
        private readonly PasswordEntry txtMasterKey;

        public SelectExportModeWindow() : this(BuilderHelper.CreateBuilder())
        {
        }

        private SelectExportModeWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibility"));
            txtMasterKey = new PasswordEntry(builder.GetRawOwnedObject("txtMasterKey"), builder.GetObject("butVisibility") as Button);
        }

        /// <summary>
        /// Typed text is ignored and an empty string is returned while the checkbox is off.
        /// </summary>
        public string MasterKey => this.chkUseMasterKey.Active ? this.txtMasterKey.Password : string.Empty;

        public bool IncludeCredentials => this.chkIncludeCredentials.Active;

        private void OnPasswordGenerator(object sender, System.EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true);
            // An empty generator result leaves the current key unchanged.
            if (!string.IsNullOrEmpty(password))
                this.txtMasterKey.Password = password;
        }

        private void OnUseMasterKeyToggle(object sender, System.EventArgs args)
        {
            this.sgMasterKey.Widgets.ForEach(widget => widget.Sensitive = this.chkUseMasterKey.Active);
        }
    }
}
