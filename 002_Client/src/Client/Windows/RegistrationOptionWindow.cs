/*
 * A modal GTK dialog for choosing how the application is licensed: a trial serial, a locally
 * stored serial with name and email, or a license taken from a data source that supports
 * licensing. The constructor reads the current registration state to choose the active radio
 * button and fill the fields. When the stored token hides its information, it masks those fields
 * behind "fake" stack pages. The radio handlers set registrationMode and enable their own widgets,
 * and the data source buttons edit the local dataSources list and refill the combo box. OnOk runs
 * VerifyTrial, which may switch the mode, then ValidateSerial, which checks and saves the license;
 * the dialog closes only when that succeeds.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Client.Windows
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class RegistrationOptionWindow : BaseModalDialog
    {
        /// <summary>
        /// Values stored in registrationMode, compared by the three Is...Edition properties.
        /// </summary>
        private const int REGISTRATION_MODE_TRIAL = 0;
        private const int REGISTRATION_MODE_DATASOURCE = 1;
        private const int REGISTRATION_MODE_ENTERPRISE = 2;

        #region Fields

        [Builder.Object] private readonly Button butEdit;
        [Builder.Object] private readonly Button butEditSerial;
        [Builder.Object] private readonly ComboBox cbDataSource;
        [Builder.Object] private readonly Image imgAdd;
        [Builder.Object] private readonly Image imgEdit;
        [Builder.Object] private readonly Image imgEditSerial;
        [Builder.Object] private readonly Image imgImport;
        [Builder.Object] private readonly Label lblExpiration;
        [Builder.Object] private readonly RadioButton rbEnterprise;
        [Builder.Object] private readonly RadioButton rbEnterpriseTrial;
        [Builder.Object] private readonly RadioButton rbFromDataSource;
        [Builder.Object] private readonly SizeGroup sgDataSource;
        [Builder.Object] private readonly SizeGroup sgEnterprise;
        [Builder.Object] private readonly SizeGroup sgEnterpriseTrial;
        [Builder.Object] private readonly Entry txtSerial;
        [Builder.Object] private readonly Entry txtSerialFake;
        [Builder.Object] private readonly Entry txtTrialSerial;
        [Builder.Object] private readonly Entry txtEmail;
        [Builder.Object] private readonly Entry txtEmailFake;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Entry txtNameFake;
        [Builder.Object] private readonly Stack stkNameFake;
        [Builder.Object] private readonly Stack stkEmailFake;
        [Builder.Object] private readonly Stack stkSerialFake;

        /// <summary>
        /// Holds only data sources whose security reports license support; the constructor replaces
        /// this initial list, and EditDataSource replaces entries by ID.
        /// </summary>
        private readonly List<BaseConnectionDataSource> dataSources = new List<BaseConnectionDataSource>();
        /// <summary>
        /// Set from column 2 of the combo row in OnDataSourceChanged; ValidateSerial and
        /// OnDataSourceEdit look it up again in dataSources by ID.
        /// </summary>
        private BaseConnectionDataSource selectedDataSource;
        /// <summary>
        /// Starts at 0, the trial mode, until one of the edition toggle handlers runs.
        /// </summary>
        private int registrationMode;

        /// <summary>
        /// Set by OnEditSerial when the stored token hides its information, so that ValidateSerial
        /// clears that flag on save.
        /// </summary>
        private bool clearHideLocalLicenseRegistrationInformationOnSave;
        /// <summary>
        /// True only when the constructor loaded a non-trial serial; while false, ValidateSerial
        /// clears HideLicenseInformation on save.
        /// </summary>
        private bool loadedSerialIsLocalLicense;

        #endregion

        #region Constructors

        public RegistrationOptionWindow() : this(BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/RegistrationOptionWindow.cs"))
        {
        }

        private RegistrationOptionWindow(Builder builder) : base(builder.GetRawOwnedObject(nameof(RegistrationOptionWindow)))
        {
            // Autoconnect binds the Builder.Object fields and the signal handlers, so it must run
            // before any widget field is touched below.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgAdd.Pixbuf = ImageResources.RibbonAddSmall;
            imgEdit.Pixbuf = ImageResources.RibbonEditSmall;
            imgImport.Pixbuf = ImageResources.RibbonImportSmall;
            imgEditSerial.Pixbuf = ImageResources.RibbonEditSmall;

            if (RegistrationManager.LicenseDatasourceID != Guid.Empty)
            {
                rbFromDataSource.Active = true;
            }

            dataSources = DataSourceManager.DataSources.Where(d => d.Security.IsLicensesSupported).ToList();

            SerialToken token = OptionManager.Options.LocalLicenseToken;
            // Treated as a trial when no serial is stored, when the token's name is the "TRIAL"
            // marker that ValidateSerial writes for trial saves, or when the registration manager
            // reports a trial.
            if (string.IsNullOrWhiteSpace(RegistrationManager.Serial) || token.Name == "TRIAL" || RegistrationManager.IsTrial)
            {
                rbEnterpriseTrial.Active = true;
                txtTrialSerial.Text = RegistrationManager.Serial;
                lblExpiration.Text = RegistrationManager.GetTrialRemainingDaysLabel();
            }
            else
            {
                rbEnterprise.Active = true;

                txtEmail.Text = token.Email;
                txtName.Text = token.Name;
                txtSerial.Text = RegistrationManager.Serial;

                // Hidden license information masks all three fields. Otherwise only the serial is
                // masked, when a non-default registration has a serial, and butEditSerial is
                // enabled as the way to reveal and replace it.
                if (token.HideLicenseInformation)
                {
                    ChangeFakeStack(stkNameFake);
                    ChangeFakeStack(stkEmailFake);
                    ChangeFakeStack(stkSerialFake);
                }
                else if (!OptionManager.Options.UseDefaultRegistration && !string.IsNullOrEmpty(RegistrationManager.Serial))
                {
                    ChangeFakeStack(stkSerialFake);
                    butEditSerial.Sensitive = true;
                }

                loadedSerialIsLocalLicense = true;
            }

            // The free-upgrade date overwrites any trial remaining-days text that was put in the
            // same label above.
            if (RegistrationService.UpgradeExpiration.HasValue)
            {
                lblExpiration.Visible = true;
                lblExpiration.Text = string.Format(UIResources.lblFreeUpgradeUntilX, RegistrationService.UpgradeExpiration.Value.ToLongDateString());
            }

            // Called with no selection, so the combo box opens with no active row.
            FillPopUpButton();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only when ValidateSerial stores a serial that differs from the saved registration
        /// serial.
        /// </summary>
        public bool HasChanged { get; private set; }

        private bool IsDataSourceRegistration
        {
            get { return registrationMode == REGISTRATION_MODE_DATASOURCE; }
        }

        private bool IsEnterpriseEdition
        {
            get { return registrationMode == REGISTRATION_MODE_ENTERPRISE; }
        }

        private bool IsEnterpriseTrialEdition
        {
            get { return registrationMode == REGISTRATION_MODE_TRIAL; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Opens the data source editor and, on accept, puts this instance in the list in place of
        /// any entry with the same ID. The finally block refills the combo box on every path,
        /// including cancel and null, and selects this data source only if its ID is in the list.
        /// </summary>
        private void EditDataSource(BaseConnectionDataSource dataSource)
        {
            try
            {
                if (dataSource == null)
                {
                    return;
                }

                using (var frm = new DataSourceWindow(dataSource))
                {
                    if (frm.Run() != (int)ResponseType.Accept)
                    {
                        return;
                    }
                }

                // FirstOrDefault yields null when no entry matches, and removing null leaves the
                // list unchanged, so a new data source is simply appended.
                dataSources.Remove(dataSources.FirstOrDefault(d => d.ID == dataSource.ID));
                dataSources.Add(dataSource);
            }
            finally
            {
                FillPopUpButton(dataSource);
            }
        }

        /// <summary>
        /// Rebuilds the combo model from dataSources; each row holds the small image as a pixbuf,
        /// the name, and the data source object in column 2, which OnDataSourceChanged reads back.
        /// </summary>
        private void FillPopUpButton(BaseConnectionDataSource selected = null)
        {
            var store = cbDataSource.Model as ListStore;
            store?.Clear();

            foreach (var dataSource in dataSources)
            {
                // If the model is not a ListStore, nothing is appended and TreeIter.Zero is used
                // as the iterator.
                var iter = store?.AppendValues(dataSource.ImageSmall.ToPixbuf(), dataSource.Name, dataSource) ?? TreeIter.Zero;

                if (dataSource.ID == selected?.ID)
                {
                    cbDataSource.SetActiveIter(iter);
                }
            }
        }

        /// <summary>
        /// "fake" and "real" are the child names of the stacks that wrap each masked field.
        /// </summary>
        private void ChangeFakeStack(Stack stack)
        {
            stack.VisibleChildName = "fake";
        }

        private void ChangeRealStack(Stack stack)
        {
            stack.VisibleChildName = "real";
        }

        private void OnDataSourceAdd(object sender, EventArgs args)
        {
            // Only data source types that support licenses are offered.
            using (var frm = new AddDataSourceWindow(DataSourceTypeManager.DataSourceTypes.Where(d => d.Security.IsLicensesSupported).ToArray()))
            {
                if (frm.Run() != (int)ResponseType.Accept || frm.SelectedDataSource == null)
                {
                    frm.Destroy();
                    return;
                }

                // The chosen template is cloned and given a fresh ID, so editing never changes the
                // template and EditDataSource appends it as a new entry.
                var dataSource = frm.SelectedDataSource.Clone();
                dataSource.ID = Guid.NewGuid();
                EditDataSource(dataSource);
                frm.Destroy();
            }
        }

        private void OnDataSourceChanged(object sender, EventArgs args)
        {
            // No row is active right after the store is cleared, and in that case nothing changes.
            if (!cbDataSource.GetActiveIter(out var iter))
            {
                return;
            }

            butEdit.Sensitive = !dataSources.IsEmpty();
            selectedDataSource = (BaseConnectionDataSource) cbDataSource.Model.GetValue(iter, 2);
        }

        private void OnDataSourceEdit(object sender, EventArgs args)
        {
            if (dataSources.IsEmpty() || selectedDataSource == null)
            {
                return;
            }

            // A null result, for an ID no longer in the list, is ignored by EditDataSource apart
            // from refilling the combo box.
            var dataSource = dataSources.FirstOrDefault(d => d.ID == selectedDataSource.ID);

            EditDataSource(dataSource);
        }

        private void OnDataSourceImport(object sender, EventArgs args)
        {
            // The callback uses only the first chosen file and only the first data source imported
            // from it.
            UIManager.ShowOpenPanel(FilterConsts.RDD_FILTER, false, fileNames =>
            {
                if (ArrayUtils.IsNullOrEmpty(fileNames))
                {
                    return;
                }

                string file = fileNames[0];
                if (string.IsNullOrEmpty(file))
                {
                    return;
                }

                var ds = ImportExportService.ImportDataSource(file);
                if (ArrayUtils.IsNullOrEmpty(ds))
                {
                    return;
                }

                var dataSource = ds[0];
                if (dataSource == null)
                {
                    return;
                }

                if (!dataSource.Security.IsLicensesSupported)
                {
                    UIManager.ShowValidationMessage(MsgResources.ThisDataSourceDoesNotSupportLicensing);
                    return;
                }

                // A fresh ID keeps the imported copy from replacing an existing list entry, and it
                // is never marked as default.
                dataSource.ID = Guid.NewGuid();
                dataSource.IsDefault = false;

                EditDataSource(dataSource);
            }, null);
        }

        /// <summary>
        /// Each edition handler records its mode and sets its size group's widgets sensitive
        /// according to whether the sending radio button is now active; a sender that is not a
        /// RadioButton disables them.
        /// </summary>
        private void OnEditionDataSource(object sender, EventArgs args)
        {
            registrationMode = REGISTRATION_MODE_DATASOURCE;

            var button = sender as RadioButton;
            sgDataSource.Widgets.ForEach(widget => widget.Sensitive = button?.Active ?? false);

            butEdit.Sensitive = !dataSources.IsEmpty();
        }

        private void OnEditionEnterprise(object sender, EventArgs args)
        {
            registrationMode = REGISTRATION_MODE_ENTERPRISE;

            var button = sender as RadioButton;
            sgEnterprise.Widgets.ForEach(widget => widget.Sensitive = button?.Active ?? false);
        }

        private void OnEditionEnterpriseTrial(object sender, EventArgs args)
        {
            registrationMode = REGISTRATION_MODE_TRIAL;

            var button = sender as RadioButton;
            sgEnterpriseTrial.Widgets.ForEach(widget => widget.Sensitive = button?.Active ?? false);
        }

        /// <summary>
        /// Clears the serial and shows its real entry. When the token hides its information, name
        /// and email are also cleared and revealed, and the flag makes ValidateSerial stop hiding
        /// them on save.
        /// </summary>
        private void OnEditSerial(object sender, EventArgs args)
        {
            txtSerial.Text = string.Empty;
            ChangeRealStack(stkSerialFake);

            if (OptionManager.Options.LocalLicenseToken.HideLicenseInformation)
            {
                txtName.Text = string.Empty;
                ChangeRealStack(stkNameFake);

                txtEmail.Text = string.Empty;
                ChangeRealStack(stkEmailFake);

                clearHideLocalLicenseRegistrationInformationOnSave = true;
            }
        }

        /// <summary>
        /// Reformats the whole entry text after each insertion and shifts the insert position by
        /// the change in length, so the cursor stays after the typed text; for example, if
        /// formatting turns 5 characters into 6, Position moves one further.
        /// </summary>
        private void OnInsert(object sender, TextInsertedArgs args)
        {
            var entry = sender as Entry;
            if (entry == null)
            {
                return;
            }

            int oldLength = entry.Text.Length;
            entry.Text = SerialFormatter.FormatSerial(entry.Text);

            if (oldLength != entry.Text.Length)
            {
                args.Position += entry.Text.Length - oldLength;                     
            }
        }

        /// <summary>
        /// VerifyTrial must run first because it may move a full serial from the trial field into
        /// txtSerial and switch to enterprise mode before validation.
        /// </summary>
        private void OnOk(object sender, EventArgs args)
        {
            VerifyTrial();

            if (ValidateSerial())
            {
                Respond(ResponseType.Ok);
                Hide();
            }
        }

        private void OnRequestTrial(object sender, EventArgs args)
        {
            RegistrationManager.RequestTrial();
        }

        /// <summary>
        /// Returns true only after the registration settings have been updated. Every failure shows
        /// a message, except a missing selection or missing list entry and a cancelled connection.
        /// </summary>
        private bool ValidateSerial()
        {
            // Every path in this block returns, so the local-serial code below runs only for the
            // trial and enterprise modes.
            if (IsDataSourceRegistration)
            {
                if (selectedDataSource == null)
                {
                    return false;
                }

                var dataSource = dataSources?.FirstOrDefault(d => d.ID == selectedDataSource.ID);
                if (dataSource == null)
                {
                    return false;
                }

                try
                {
                    // If the user gets a serial through the data source engine and the data source
                    // is not yet in the saved options, a clone is added, the options are saved,
                    // and the clone becomes the current data source with its security loaded.
                    if (RegistrationManager.TrySetSerialFromUser(dataSource.Engine))
                    {
                        if (OptionManager.Options.DataSources.All(d => d.ID != dataSource.ID))
                        {
                            dataSource = dataSource.Clone();
                            OptionManager.Options.DataSourceList.Add(dataSource);
                            OptionManager.SaveOptions(true);

                            try
                            {
                                UIManager.FrmMain.RefreshDataSources();
                            }
                            finally
                            {
                                DataSourceManager.DataSource = dataSource;
                                SecurityManager.LoadSecurity(dataSource);
                            }
                        }

                        return true;
                    }

                    UIManager.ShowValidationMessage(MsgResources.UserHasNotBeenAssignedAValidSerial);
                    return false;
                }
                catch (Exception ex)
                {
                    // A cancelled connection fails silently; any other error is logged and
                    // reported as a connection failure.
                    if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                    {
                        return false;
                    }

                    LogManager.LogSilentError(ex, true);
                    UIManager.ShowValidationMessage(MsgResources.UnableToConnectToTheDataSource);
                    return false;
                }
            }

            // Trial and enterprise registrations drop any stored license data source link.
            RegistrationManager.LicenseDatasourceID = Guid.Empty;

            string email = string.Empty;
            string name;
            string serial;

            if (IsEnterpriseTrialEdition)
            {
                name = "TRIAL";
                serial = txtTrialSerial.Text;
            }
            else
            {
                // "TRIAL" is reserved as the trial marker name, so a typed "trial" in any letter
                // case is cleared and then rejected by the empty-name check.
                if (!IsDataSourceRegistration && txtName.Text.ToUpper() == "TRIAL")
                {
                    txtName.Text = string.Empty;
                }

                if (string.IsNullOrEmpty(txtName.Text))
                {
                    UIManager.ShowValidationMessage(MsgResources.PleaseEnterAYourNameOrCompanyName);
                    return false;
                }

                if (string.IsNullOrEmpty(txtEmail.Text) || !ValidationHelper.IsValidEmail(txtEmail.Text))
                {
                    UIManager.ShowValidationMessage(MsgResources.PleaseEnterAValidEmail);
                    return false;
                }

                email = txtEmail.Text;
                name = txtName.Text;
                serial = txtSerial.Text;
            }

            // For an invalid serial, the message adds the detected key type when one is
            // recognised, and a download hint for that product, with the enterprise edition name
            // appended for non-free types.
            if (!RegistrationManager.IsValidLicense(serial))
            {
                ProductLicense k = RegistrationManager.GetProductLicense(serial);
                string message = MsgResources.TheSerialNumberIsNotValid;
                if (k != null)
                {
                    message += "\r\n\r\n" + MsgResources.YouHaveEnteredAKeyOfType + k.GetDescription() + ".";
                    if (k.Product == ProductLicense.ProductNames.RDM)
                    {
                        string productKind = k.GetDescription();
                        if (k.Type != ProductLicense.ProductTypes.Free)
                        {
                            productKind += " " + BusinessResources.ApplicationEdition_Enterprise;
                        }

                        message += "\r\n" + string.Format(MsgResources.ToUseThisLicenseYouMustDownloadXFromOurWebsite, productKind);
                    }
                }

                UIManager.ShowValidationMessage(message);
                return false;
            }

            // Only non-trial enterprise serials are checked online; the three error results below
            // block saving, and any other result proceeds.
            if (IsEnterpriseEdition && !RegistrationManager.IsTrialLicense(serial))
            {
                var result = RDMOManager.SendRegistrationEnterprise(serial, email);

                if (result == ValidateLicenseOnlineResult.ErrorBadEmail)
                {
                    UIManager.ShowValidationMessage(MsgResources.UnableToValidateSerialNumberOnlineInvalidEmail);
                    return false;
                }

                if (result == ValidateLicenseOnlineResult.ErrorBadSerial)
                {
                    UIManager.ShowValidationMessage(MsgResources.UnableToValidateSerialNumberOnlineInvalidSerial);
                    return false;
                }

                if (result == ValidateLicenseOnlineResult.ErrorBlackListed)
                {
                    UIManager.ShowValidationMessage(MsgResources.UnableToValidateSerialNumberOnlineBlackListed);
                    return false;
                }
            }

            var token = OptionManager.Options.LocalLicenseToken;

            // The serial and HasChanged change only when the serial differs from the saved one,
            // while name and email are always overwritten; a trial save stores an empty email.
            if (serial != OptionManager.Options.RegistrationSerial)
            {
                RegistrationManager.Serial = serial;
                token.Serial = serial;

                HasChanged = true;
            }

            token.Email = email;
            token.Name = name;

            OptionManager.Options.EditionSelected = true;
            OptionManager.Options.DontShowFreeUpgradePeriodOver = false;

            // Hiding is turned off when the user chose to re-enter the serial, or when the dialog
            // did not start from a locally stored non-trial serial.
            if (clearHideLocalLicenseRegistrationInformationOnSave || !loadedSerialIsLocalLicense)
            {
                token.HideLicenseInformation = false;
            }

            OptionManager.Options.LocalLicenseToken = token;

            return true;
        }

        /// <summary>
        /// Lets a full license typed into the trial field be accepted. A valid non-trial serial
        /// there is moved to txtSerial and the mode becomes enterprise, so ValidateSerial then
        /// requires a name and an email. An empty, trial or invalid serial leaves everything
        /// unchanged.
        /// </summary>
        private void VerifyTrial()
        {
            if (!IsEnterpriseTrialEdition || string.IsNullOrEmpty(txtTrialSerial.Text))
            {
                return;
            }

            var serial = txtTrialSerial.Text;
            if (RegistrationManager.IsTrialLicense(serial))
            {
                return;
            }

            if (!RegistrationManager.IsValidLicense(serial))
            {
                return;
            }

            txtSerial.Text = serial;
            txtTrialSerial.Text = string.Empty;
            registrationMode = REGISTRATION_MODE_ENTERPRISE;
        }

        #endregion
    }
}
