/*
 * Edits the user settings for an application ID, a certificate mode and a certificate thumbprint
 * in a modal dialog. The constructor binds the builder widgets, fills cbCertificateMode from the
 * CyberArkAimCertificateMode values and copies the stored settings in. OnBrowse fills the
 * thumbprint from a certificate picker and OnClear resets the fields. OnOk reads the selected mode
 * back from storeCertificateMode, validates, writes the three settings and saves them.
 */
using Client.Helpers;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows.MyAccountSettings
{
    public class CyberArkAimMyAccountSettingsWindow : BaseModalDialog
    {
        #region Gtk Widgets

        [Gtk.Builder.Object] private readonly Gtk.Entry txtApplicationId;
        [Gtk.Builder.Object] private readonly Gtk.ComboBox cbCertificateMode;
        [Gtk.Builder.Object] private readonly Gtk.ListStore storeCertificateMode;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtThumbprint;
        [Gtk.Builder.Object] private readonly Gtk.SizeGroup sgManual;

        #endregion

        #region Fields

        /// <summary>
        /// Column indexes of storeCertificateMode; OnOk reads the mode back from the value column.
        /// </summary>
        private const int COMBO_BOX_NAME = 0;
        private const int COMBO_BOX_VALUE = 1;

        #endregion

        #region Constructors

        public CyberArkAimMyAccountSettingsWindow() :
            this(BuilderHelper.CreateBuilder(
                "/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/MyAccountSettings/CyberArkAimMyAccountSettingsWindow.cs"
                )
            )
        {
        }

        private CyberArkAimMyAccountSettingsWindow(Gtk.Builder builder) :
            base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtApplicationId.Text = DataSourceManager.UserSettings.CyberArkAimApplicationID;

            // The predicate receives each mode and is true for the one equal to the stored
            // CyberArkAimCertificateMode.
            EnumHelper.PopulateLocalized<CyberArkAimCertificateMode>(this.cbCertificateMode, (mode) => mode == DataSourceManager.UserSettings.CyberArkAimCertificateMode);

            this.txtThumbprint.Text = DataSourceManager.UserSettings.CyberArkAimCertificateThumbprint;
        }

        #endregion

        #region Private Methods

        private void OnBrowse(object sender, System.EventArgs args)
        {
            SelectCertificateThumbprintWindow dlgCertificateList = new SelectCertificateThumbprintWindow();
            try
            {
                // Run blocks until the picker closes; any response other than Ok leaves the
                // thumbprint unchanged.
                if (dlgCertificateList.Run() != (int)ResponseType.Ok)
                    return;

                this.txtThumbprint.Text = dlgCertificateList.Thumbprint;
            }
            finally
            {
                // The finally block destroys the picker on both the early return and the success
                // path.
                dlgCertificateList.Destroy();
            }
        }

        private void OnClear(object sender, System.EventArgs args)
        {
            // Index 0 selects the first row of the mode combo.
            this.cbCertificateMode.Active = 0;
            this.txtApplicationId.Text = string.Empty;
            this.txtThumbprint.Text = string.Empty;
        }

        private void OnOk(object sender, System.EventArgs args)
        {
            // Get the Certificate Mode Value
            TreeIter iter;
            // With no row selected there is no mode to save, so OK does nothing and the dialog
            // stays open.
            if (!this.cbCertificateMode.GetActiveIter(out iter))
                return;

            var certificateMode = (CyberArkAimCertificateMode)this.storeCertificateMode.GetValue(iter, COMBO_BOX_VALUE);

            // Checks start once an application ID is given, or once a thumbprint is typed while in
            // Manual mode; in any other mode the thumbprint text is ignored. Example: Manual mode
            // with the ID filled and the thumbprint empty enters the block, passes the ID check
            // and stops on CyberArkAimTheCertificateIsRequired.
            if (!string.IsNullOrEmpty(this.txtApplicationId.Text) ||
                (!string.IsNullOrEmpty(this.txtThumbprint.Text) && certificateMode == CyberArkAimCertificateMode.Manual))
            {
                if (string.IsNullOrEmpty(this.txtApplicationId.Text))
                {
                    Daldevel.RemoteDesktopManager.Managers.UIManager.ShowValidationMessage(MsgResources.TheApplicationIDIsRequired);
                    return;
                }

                if (string.IsNullOrEmpty(this.txtThumbprint.Text) && certificateMode == CyberArkAimCertificateMode.Manual)
                {
                    Daldevel.RemoteDesktopManager.Managers.UIManager.ShowValidationMessage(MsgResources.CyberArkAimTheCertificateIsRequired);
                    return;
                }
            }

            Daldevel.RemoteDesktopManager.Managers.DataSourceManager.UserSettings.CyberArkAimApplicationID = this.txtApplicationId.Text;
            Daldevel.RemoteDesktopManager.Managers.DataSourceManager.UserSettings.CyberArkAimCertificateMode = certificateMode;
            // Outside Manual mode an empty thumbprint is stored, whatever the entry holds.
            Daldevel.RemoteDesktopManager.Managers.DataSourceManager.UserSettings.CyberArkAimCertificateThumbprint = certificateMode == CyberArkAimCertificateMode.Manual ? this.txtThumbprint.Text : string.Empty;
            Daldevel.RemoteDesktopManager.Managers.DataSourceManager.SaveUserSettings();
            this.Respond(Gtk.ResponseType.Ok);
            this.Hide();
        }

        #endregion
    }
}
