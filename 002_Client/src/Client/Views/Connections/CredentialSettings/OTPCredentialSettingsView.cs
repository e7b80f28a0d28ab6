/*
 * Edits the one-time-password settings of a credential connection in a GTK view: the key, code
 * size, hash algorithm, time step, QR code account and application names, and the recovery codes.
 * The constructor binds the widgets from a builder and then runs LoadSettings, which copies the
 * connection's stored values into them. Save checks the key and, only if it passes, writes every
 * widget back to the connection's Credentials, with the recovery codes going to its
 * MetaInformation. The OTPRecoveryCodes property holds the working list of recovery codes between
 * loading, the recovery-codes dialog and Save.
 */
using System;
using Client.Helpers;
using Client.Properties;
using Client.Views.Controls;
using Client.Windows;
using Core;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(OTPCredentialResolverConnectionTypeDescriptor))]
    public class OTPCredentialSettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// These widget fields stay null until builder.Autoconnect runs in the constructor, so
        /// nothing may read them before that call.
        /// </summary>
        [Builder.Object]
        private readonly ComboBox cbCodeSize;
        [Builder.Object]
        private readonly ComboBox cbHashAlgorithm;
        [Builder.Object]
        private readonly Entry txtQRCodeAccount;
        [Builder.Object]
        private readonly Entry txtQRCodeApplication;
        [Builder.Object]
        private readonly SpinButton sbTimeStep;
        private readonly PasswordEntry txtKey;
        private readonly Connection credentialsConnection;
        /// <summary>
        /// Set after the first resolve in OnRecoveryCodes, so later clicks keep the codes already
        /// edited in the dialog instead of reloading them from the connection.
        /// </summary>
        private bool hasResolvedOTPCodes;

        /// <summary>
        /// Working copy of the recovery codes. LoadSettings and OnRecoveryCodes fill it, the dialog
        /// replaces it, and Save stores it in MetaInformation.
        /// </summary>
        public RecoveryCodeItem[] OTPRecoveryCodes
        {
            get;
            set;
        }

        public OTPCredentialSettingsView(Connection credentialsConnection)
            : this(credentialsConnection, BuilderHelper.CreateBuilder())
        {
        }

        private OTPCredentialSettingsView(Connection credentialsConnection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Must come first, because LoadSettings and the PasswordEntry below rely on the widget
            // fields it fills.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.credentialsConnection = credentialsConnection;
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butHidePassword"));
            // The key entry is tied to the hide-password button created just above, and its
            // TouchConnection is set to the edited connection.
            txtKey = new PasswordEntry(builder.GetRawOwnedObject("txtKey"), builder.GetObject("butHidePassword") as Button)
            {
                TouchConnection = this.credentialsConnection
            };
            // Runs last, so txtKey already exists when its Password is set.
            LoadSettings(credentialsConnection);
        }

        /// <summary>
        /// Both key checks run before any assignment, so a rejected save shows one message, returns
        /// false and leaves Credentials untouched.
        /// </summary>
        public override bool Save()
        {
            if (string.IsNullOrEmpty(txtKey.Password))
            {
                UIManager.ShowErrorMessage(MsgResources.KeyIsRequired);
                return false;
            }

            if (!OtpHelper.ValidateBase32(txtKey.Password))
            {
                UIManager.ShowErrorMessage(MsgResources.KeyMustBeInBase32);
                return false;
            }

            // Column 1 of the combo model holds the enum value. When no row is active, the stored
            // code size is kept.
            if (cbCodeSize.GetActiveIter(out TreeIter iter))
            {
                credentialsConnection.Credentials.OTPCodeSize = (OTPCodeSize)cbCodeSize.Model.GetValue(iter, 1);
            }

            if (cbHashAlgorithm.GetActiveIter(out iter))
            {
                credentialsConnection.Credentials.OTPHashAlgorithm = (OTPHashAlgorithm)cbHashAlgorithm.Model.GetValue(iter, 1);
            }

            credentialsConnection.Credentials.OTPKey = txtKey.Password;
            credentialsConnection.Credentials.OTPTimeStep = sbTimeStep.ValueAsInt;
            credentialsConnection.Credentials.OTPQRCodeAccountName = txtQRCodeAccount.Text;
            credentialsConnection.Credentials.OTPQRCodeApplicationName = txtQRCodeApplication.Text;
            credentialsConnection.MetaInformation.OTPRecoveryCodes = OTPRecoveryCodes;

            return true;
        }

        private void LoadSettings(Connection connection)
        {
            // The predicate makes the row whose value equals the stored setting the active one.
            EnumHelper.PopulateLocalized<OTPCodeSize>(cbCodeSize, value => value == connection.Credentials.OTPCodeSize);
            EnumHelper.PopulateLocalized<OTPHashAlgorithm>(cbHashAlgorithm, value => value == connection.Credentials.OTPHashAlgorithm);

            txtKey.Password = connection.Credentials.OTPKey;
            sbTimeStep.Value = connection.Credentials.OTPTimeStep;
            txtQRCodeAccount.Text = credentialsConnection.Credentials.OTPQRCodeAccountName;
            txtQRCodeApplication.Text = credentialsConnection.Credentials.OTPQRCodeApplicationName;

            OTPRecoveryCodes = connection.MetaInformation.OTPRecoveryCodes;
        }

        /// <summary>
        /// On the first click only, resolves the connection's passwords and reloads the recovery
        /// codes from its MetaInformation, replacing the array that LoadSettings took. Only an Ok
        /// response replaces OTPRecoveryCodes, and the window is destroyed in every case.
        /// </summary>
        private void OnRecoveryCodes(object sender, EventArgs args)
        {
            if (!hasResolvedOTPCodes && credentialsConnection != null)
            {
                ActionManager.ResolvePasswords(credentialsConnection);
                OTPRecoveryCodes = credentialsConnection.MetaInformation.OTPRecoveryCodes;
                hasResolvedOTPCodes = true;
            }

            var window = new RecoveryCodesWindow(OTPRecoveryCodes);
            
            if (window.Run() == (int)ResponseType.Ok)
            {
                OTPRecoveryCodes = window.OTPRecoveryCodes;
            }

            window.Destroy();
        }
    }
}
