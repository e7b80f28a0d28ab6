/*
 * Shows the general settings of one data source license in a Gtk grid, lets the user type a
 * serial, and checks that serial against product, free-license and expiry rules. The constructor
 * connects the builder widgets, fills them from the given license and then runs SetControlStates.
 * SetControlStates runs ValidateLicense on the typed serial and refreshes the status image and
 * labels. It copies the serial into the license only when it is valid, the view is new and the
 * serial has changed. The entry's text handlers reformat the serial as it is typed and re-validate
 * only once the text already matches its formatted form.
 */
using System;
using Client.Helpers;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;
using MsgResources = Daldevel.RemoteDesktopManager.Properties.MsgResources;
using Image = Gtk.Image;

namespace Client.Views.Management
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class LicenseGeneralSettingsView : Grid
    {
        /// <summary>
        /// These widget fields are assigned by builder.Autoconnect in the private constructor, so
        /// no member may use them before that call.
        /// </summary>
        [Builder.Object] private readonly Image imgLicenseStatus = null;
        [Builder.Object] private readonly Label lblError = null;
        [Builder.Object] private readonly Label lblProductValue = null;
        [Builder.Object] private readonly Label lblExpirationValue = null;
        [Builder.Object] private readonly Label lblDescriptionValue = null;
        [Builder.Object] private readonly Entry txtID = null;
        [Builder.Object] private readonly Entry txtSerial = null;
        [Builder.Object] private readonly CheckButton chkAutoAssignNewUser = null;
        /// <summary>
        /// The license being edited. This view only writes its Serial, from SetControlStates, and
        /// only after the typed serial has passed validation.
        /// </summary>
        private readonly DataSourceLicense license;

        public LicenseGeneralSettingsView(DataSourceLicense license, LicenseEditMethod licenseEditMethod = LicenseEditMethod.Manual)
            : this(license, BuilderHelper.CreateBuilder(), licenseEditMethod)
        {
        }

        /// <summary>
        /// Autoconnect and Translate must run first because every later step reads or writes the
        /// builder widgets.
        /// </summary>
        private LicenseGeneralSettingsView(DataSourceLicense license, Builder builder, LicenseEditMethod licenseEditMethod = LicenseEditMethod.Manual) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Only the Manual edit method counts as a new license. The Serial and Users methods
            // open an existing one, and expiry checks and serial write-back are skipped for them.
            IsNew = licenseEditMethod == LicenseEditMethod.Manual;
            this.license = license;

            txtSerial.IsEditable = IsNew;

            // Loading must come before SetControlStates, which validates whatever text
            // LoadLicenseSettings put into txtSerial.
            LoadLicenseSettings();
            SetControlStates();
        }

        public bool IsAutoAssigned => chkAutoAssignNewUser.Active;

        public bool IsNew { get; }

        /// <summary>
        /// Returns the entry text as typed, without the upper-casing that validation applies.
        /// </summary>
        public string Serial => txtSerial.Text;

        /// <summary>
        /// Rejects a blank or whitespace-only serial with a prompt. Otherwise it validates an
        /// upper-cased copy of the serial, with any error shown as a prompt.
        /// </summary>
        public bool ValidateData()
        {
            if (string.IsNullOrWhiteSpace(txtSerial.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheSerialIsRequired);
                return false;
            }

            // On a development computer this returns true even when validation failed, but any
            // error prompt from ValidateLicense has already been shown.
            return ValidateLicense(new DataSourceLicense(txtSerial.Text.ToUpper())) || SystemService.IsDevelopmentComputer;
        }

        private void LoadLicenseSettings()
        {
            txtID.Text = license.ID.ToString().ToUpperInvariant();
            // A null serial leaves the entry with null text through the null-conditional call.
            txtSerial.Text = license.Serial?.ToUpper();
            chkAutoAssignNewUser.Active = license.IsAutoAssigned;
        }

        /// <summary>
        /// Sends the error to a message prompt or to lblError, depending on the action. Any other
        /// action value is ignored.
        /// </summary>
        private void ProcessErrorMessage(ValidationLicenseAction action, string error)
        {
            switch (action)
            {
                case ValidationLicenseAction.Prompt:
                    UIManager.ShowValidationMessage(error);
                    break;
                case ValidationLicenseAction.Label:
                    lblError.Text = error;
                    break;
            }
        }

        private enum ValidationLicenseAction
        {
            Prompt,
            Label
        }

        /// <summary>
        /// Returns true only for a complete, valid, non-free license of a supported product. For
        /// new licenses it also rejects expired subscriptions and expired RemoteDesktopManager
        /// licenses whose free upgrade period is over.
        /// </summary>
        private bool ValidateLicense(DataSourceLicense dataSourceLicense, ValidationLicenseAction action = ValidationLicenseAction.Prompt)
        {
            // Empty or incomplete serials are not reported as errors. The label is cleared so that
            // half-typed input shows no message.
            if(dataSourceLicense == null || dataSourceLicense.IsEmpty || dataSourceLicense.IsIncomplete)
            {
                lblError.Text = string.Empty;
                return false;
            }

            if (!dataSourceLicense.IsValid)
            {
                ProcessErrorMessage(action, MsgResources.LicenseIsNotValid);
                return false;
            }

            switch (dataSourceLicense.License.ProductName)
            {
                case ProductLicense.ProductNames.RemoteDesktopManager:
                    // The plain RemoteDesktopManager product is accepted only when the current
                    // connection data source is an RDMSConnectionDataSource.
                    if (!(ConnectionManager.DataSource is RDMSConnectionDataSource))
                    {
                        ProcessErrorMessage(action, MsgResources.LicenseNotSupportedOrNotValid);
                        return false;
                    }
                    // After passing the data source check, control jumps into the shared free and
                    // expiry checks below.
                    goto case ProductLicense.ProductNames.RemoteDesktopManagerPlatinum;


                case ProductLicense.ProductNames.RemoteDesktopManagerPlatinum:
                case ProductLicense.ProductNames.AdminArsenal:
                case ProductLicense.ProductNames.UniversalRemoteAccess:
                    if (dataSourceLicense.License.IsFree)
                    {
                        ProcessErrorMessage(action, MsgResources.LicenseNotSupportedOrNotValid);
                        return false;
                    }
                    // Expiry matters only for a new license, so an existing expired license still
                    // validates here.
                    if (IsNew && dataSourceLicense.IsExpired)
                    {
                        if (dataSourceLicense.IsSubscription)
                        {
                            ProcessErrorMessage(action, MsgResources.LicenseIsExpired);
                            return false;
                        }

                        // An expired perpetual license is rejected only when both conditions hold:
                        // its free upgrade period is over and it is a RemoteDesktopManager
                        // license.
                        if (RegistrationManager.CheckFreeUpgradePeriodOver(dataSourceLicense.EndDate) && dataSourceLicense.IsRemoteDesktopManager)
                        {
                            ProcessErrorMessage(action, MsgResources.LicenseIsExpired);
                            return false;
                        }
                    }

                    return true;

                default:
                    ProcessErrorMessage(action, MsgResources.LicenseNotSupportedOrNotValid);
                    return false;
            }
        }

        /// <summary>
        /// Re-validates the typed serial with errors shown in lblError and refreshes the status
        /// image, product, description, expiration and auto-assign controls.
        /// </summary>
        private void SetControlStates()
        {
            DataSourceLicense dataSourceLicense = new DataSourceLicense(txtSerial.Text.ToUpper());

            // We allow user to enter invalid serial. UI is updated but we don't save the information in the license if serial is not valid.
            bool isValid = ValidateLicense(dataSourceLicense, ValidationLicenseAction.Label);

            // Once a valid new serial has been copied into the license, the entry is locked so the
            // accepted serial cannot be changed in this view.
            if (isValid && IsNew && license.Serial != dataSourceLicense.Serial)
            {
                license.Serial = dataSourceLicense.Serial;
                txtSerial.IsEditable = false;
            }

            if (isValid)
                lblError.Text = string.Empty;

            // The status image appears only when the serial is valid and passes ValidateLicense a
            // second time, this time with the default Prompt action.
            imgLicenseStatus.Pixbuf = dataSourceLicense.IsValid && ValidateLicense(dataSourceLicense) ? dataSourceLicense.GetStatusImage().ToPixbuf() : null;
            // For a valid serial, shows the product name passed through SplitCamelCase, with the
            // free label appended in parentheses for free licenses. Otherwise it shows the lblNone
            // resource.
            lblProductValue.Text = dataSourceLicense.IsValid ? Daldevel.Utils.StringUtils.SplitCamelCase(dataSourceLicense.ProductName.ToString()) + (dataSourceLicense.License.IsFree ? $" ({UIResources.lblFree})" : string.Empty) : UIResources.lblNone;
            lblDescriptionValue.Text = dataSourceLicense.LicenseDescription;

            lblExpirationValue.Text = RegistrationManager.GetExpirationLabel(dataSourceLicense.License?.ExpirationDate, dataSourceLicense.IsSubscription);
            // Enabling the auto-assign box depends on the stored license's IsInfinit flag, not on
            // the serial being typed.
            chkAutoAssignNewUser.Sensitive = license.IsInfinit;
        }

        /// <summary>
        /// The length comparison checks whether the text is already in formatted form. If it is
        /// not, the error is cleared and validation waits for OnInsert to reformat the text.
        /// </summary>
        private void OnLicenseTextChanged(object sender, EventArgs args)
        {
            if (!(sender is Entry entry))
                return;

            var currentCursor = entry.Text.Length;
            var serialFormatted = SerialFormatter.FormatSerial(entry.Text);

            if (currentCursor != serialFormatted.Length)
            {
                lblError.Text = string.Empty;
                return;
            }

            SetControlStates();
        }

        /// <summary>
        /// Reformats the entry text after an insertion. The insert position is then moved by the
        /// change in length, so that characters added by formatting (for example one extra
        /// separator moves it by one) leave the cursor after the inserted text.
        /// </summary>
        private void OnInsert(object sender, TextInsertedArgs args)
        {
            if (!(sender is Entry entry))
                return;

            var currentCursor = entry.Text.Length;
            entry.Text = SerialFormatter.FormatSerial(entry.Text);

            if (currentCursor != entry.Text.Length)
            {
                args.Position += entry.Text.Length - currentCursor;
            }
        }
    }
}
