/*
 * Edits the contact details stored in a connection's MetaInformation: names, customer number,
 * birthday, credentials, address, and phone, mail, Skype and web details. The constructor builds
 * the widgets from a builder and connects them. LoadSettings then copies the metadata into the
 * widgets, and Save copies the widget values back. Between those two calls, credentialInfo and
 * birthdayDateTime hold the values that are edited outside plain entries, in the credentials
 * dialog and the calendar popover. The birthday-check and text-change handlers call
 * SetControlStates again, and the action handlers start mail, map, Skype or browser actions from
 * the current field text.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;
using RemoteDesktopManager.AddOn;
using Client.Helpers;
using Client.Interfaces;
using Convert = System.Convert;
using CultureInfo = System.Globalization.CultureInfo;
using DateTimeStyles = System.Globalization.DateTimeStyles;
using UI = Daldevel.RemoteDesktopManager.Properties.UIResources;
using BusinessResources = Daldevel.RemoteDesktopManager.Properties.BusinessResources;

namespace Client.Views.Connections.ContactSettings
{
    /// <summary>
    /// A settings page that is also the Grid shown on screen, built from the builder's "MainWidget"
    /// object.
    /// </summary>
    public class InformationContactView : Grid, ISettingPage
    {
        /// <summary>
        /// Every widget in this size group is enabled or disabled as a whole by SetControlStates,
        /// depending on view mode.
        /// </summary>
        [Builder.Object] private readonly SizeGroup sgWidgets;

        [Builder.Object] private readonly Entry txtFirstName;
        [Builder.Object] private readonly Entry txtMiddleName;
        [Builder.Object] private readonly Entry txtLastName;
        [Builder.Object] private readonly Entry txtTitle;
        [Builder.Object] private readonly Entry txtCustomerNumberTitle;
        [Builder.Object] private readonly Entry txtCustomerNumber;
        [Builder.Object] private readonly Entry txtPrefix;
        [Builder.Object] private readonly ComboBox cbGender;
        [Builder.Object] private readonly ComboBox cbPrefix;
        [Builder.Object] private readonly CheckButton chkBirthday;
        [Builder.Object] private readonly Button butBirthday;
        [Builder.Object] private readonly Button butCredentials;

        [Builder.Object] private readonly Popover popOverDateSelection;
        [Builder.Object] private readonly Calendar calDateSelection;

        [Builder.Object] private readonly Entry txtCompany;
        [Builder.Object] private readonly Entry txtCity;
        [Builder.Object] private readonly Entry txtState;
        [Builder.Object] private readonly Entry txtZipCode;
        [Builder.Object] private readonly Entry txtCountry;
        [Builder.Object] private readonly ComboBox cbCountry;
        [Builder.Object] private readonly TextView txtAddress;
        [Builder.Object] private readonly Button butViewMap;

        [Builder.Object] private readonly Entry txtEmail;
        [Builder.Object] private readonly Entry txtPhone;
        [Builder.Object] private readonly Entry txtWorkPhone;
        [Builder.Object] private readonly Entry txtCell;
        [Builder.Object] private readonly Entry txtFax;
        [Builder.Object] private readonly Entry txtSkype;
        [Builder.Object] private readonly Entry txtWebsite;
        [Builder.Object] private readonly Button butEmailContact;
        [Builder.Object] private readonly Button butCallSkype;
        [Builder.Object] private readonly Button butOpenWebsite;

        /// <summary>
        /// May stay null; Save then writes nothing, and the combo fill methods are only reached
        /// once it is set.
        /// </summary>
        private Connection connection;
        /// <summary>
        /// The working birthday shown on butBirthday; Save stores it only while chkBirthday is
        /// checked.
        /// </summary>
        private DateTime birthdayDateTime;
        private bool isViewMode;

        /// <summary>
        /// Replaced by LoadSettings with the contact's credentials, or with null when no connection
        /// is loaded.
        /// </summary>
        private CredentialInfo credentialInfo = new CredentialInfo();

        public InformationContactView(Connection connection, bool isViewMode) : this(connection, isViewMode, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// Autoconnect must run before LoadSettings, because it binds the [Builder.Object] fields
        /// and the signal handlers that the rest of the class uses.
        /// </summary>
        private InformationContactView(Connection connection, bool isViewMode, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();

            this.connection = connection;
            this.isViewMode = isViewMode;

            LoadSettings(this.connection);
            // LoadSettings returns early for a null connection without calling SetControlStates,
            // so this call makes sure the control states are set in that case too.
            SetControlStates();
        }

        public bool Save()
        {
            // With no connection there is nothing to write to, yet the page still reports success.
            if (connection == null)
                return true;

            // The gender is changed only when a row is selected; column 1 of the combo's model
            // holds the Gender value.
            if (cbGender.GetActiveIter(out TreeIter treeIter))
                connection.MetaInformation.Gender = (Gender)cbGender.Model.GetValue(treeIter, 1);

            connection.MetaInformation.FirstName = txtFirstName.Text;
            connection.MetaInformation.MiddleName = txtMiddleName.Text;
            connection.MetaInformation.LastName = txtLastName.Text;
            connection.MetaInformation.Prefix = txtPrefix.Text;
            connection.MetaInformation.Title = txtTitle.Text;
            connection.MetaInformation.CustomerNumber = txtCustomerNumber.Text;

            // The button label shows the birthday in the current culture's short date format; the
            // date is saved as yyyy-MM-dd, which reads back the same under any culture. An
            // unchecked box clears it.
            connection.MetaInformation.BirthdayDateTimeString = chkBirthday.Active ? birthdayDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : string.Empty;
            // Writes back the credentials object that OnCredentials may have edited since the last
            // load.
            connection.MetaInformation.FromContactCredentialInfo(credentialInfo);
            // A label left at the localized default is stored empty, so LoadSettings shows the
            // default again in whatever language is current; only a custom label is kept.
            connection.MetaInformation.CustomerNumberLabel = txtCustomerNumberTitle.Text == UI.lblCustomerNumber ? string.Empty : txtCustomerNumberTitle.Text;

            connection.MetaInformation.Company = txtCompany.Text;
            connection.MetaInformation.Address = txtAddress.Buffer.Text;
            connection.MetaInformation.ZipCode = txtZipCode.Text;
            connection.MetaInformation.City = txtCity.Text;
            connection.MetaInformation.State = txtState.Text;
            connection.MetaInformation.Country = txtCountry.Text;

            connection.MetaInformation.Phone = txtPhone.Text;
            connection.MetaInformation.WorkPhone = txtWorkPhone.Text;
            connection.MetaInformation.Fax = txtFax.Text;
            connection.MetaInformation.Email = txtEmail.Text;
            connection.MetaInformation.Cell = txtCell.Text;
            connection.MetaInformation.Skype = txtSkype.Text;
            connection.MetaInformation.Website = txtWebsite.Text;

            return true;
        }

        /// <summary>
        /// A null argument clears every entry and disables the credentials button. It then returns
        /// before the combos are filled and leaves the connection field as it was.
        /// </summary>
        public void LoadSettings(Connection connectionToLoad)
        {
            // The null-conditional makes credentialInfo null when there is no connection to load.
            credentialInfo = connectionToLoad?.MetaInformation.ToContactCredentialInfo();

            if (!string.IsNullOrEmpty(connectionToLoad?.MetaInformation.BirthdayDateTimeString))
            {
                // A birthday saved as yyyy-MM-dd reads the same under any culture; one saved before
                // in a short date format is read with the current culture as it was, else with the
                // invariant one (month/day/year, as the default language saved it).
                birthdayDateTime = DateTime.TryParseExact(connectionToLoad.MetaInformation.BirthdayDateTimeString, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var birthday)
                    || DateTime.TryParse(connectionToLoad.MetaInformation.BirthdayDateTimeString, out birthday)
                    ? birthday : Convert.ToDateTime(connectionToLoad.MetaInformation.BirthdayDateTimeString, CultureInfo.InvariantCulture);
                chkBirthday.Active = true;
            }
            else
            {
                // With no stored birthday the calendar opens on today, and because the box is
                // unchecked, Save stores an empty string.
                birthdayDateTime = DateTime.Now;
                chkBirthday.Active = false;
            }

            txtFirstName.Text = connectionToLoad?.MetaInformation.FirstName ?? string.Empty;
            txtMiddleName.Text = connectionToLoad?.MetaInformation.MiddleName ?? string.Empty;
            txtLastName.Text = connectionToLoad?.MetaInformation.LastName ?? string.Empty;
            txtTitle.Text = connectionToLoad?.MetaInformation.Title ?? string.Empty;
            // An empty stored label falls back to the localized default text; Save turns that
            // default back into an empty string.
            txtCustomerNumberTitle.Text = string.IsNullOrEmpty(connectionToLoad?.MetaInformation.CustomerNumberLabel) ? UI.lblCustomerNumber : connectionToLoad.MetaInformation.CustomerNumberLabel;
            txtCustomerNumber.Text = connectionToLoad?.MetaInformation.CustomerNumber ?? string.Empty;

            // The button shows the date even when the box is unchecked; SetControlStates only
            // disables the button.
            butBirthday.Label = birthdayDateTime.ToShortDateString();

            txtCompany.Text = connectionToLoad?.MetaInformation.Company ?? string.Empty;
            txtCity.Text = connectionToLoad?.MetaInformation.City ?? string.Empty;
            txtState.Text = connectionToLoad?.MetaInformation.State ?? string.Empty;
            txtZipCode.Text = connectionToLoad?.MetaInformation.ZipCode ?? string.Empty;
            txtAddress.Buffer.Text = connectionToLoad?.MetaInformation.Address ?? string.Empty;

            txtEmail.Text = connectionToLoad?.MetaInformation.Email ?? string.Empty;
            txtPhone.Text = connectionToLoad?.MetaInformation.Phone ?? string.Empty;
            txtWorkPhone.Text = connectionToLoad?.MetaInformation.WorkPhone ?? string.Empty;
            txtCell.Text = connectionToLoad?.MetaInformation.Cell ?? string.Empty;
            txtFax.Text = connectionToLoad?.MetaInformation.Fax ?? string.Empty;
            txtSkype.Text = connectionToLoad?.MetaInformation.Skype ?? string.Empty;
            txtWebsite.Text = connectionToLoad?.MetaInformation.Website ?? string.Empty;

            if (connectionToLoad == null)
            {
                butCredentials.Sensitive = false;
                return;
            }

            butCredentials.Sensitive = true;
            // Assigned before the fill methods run, because each of them reads
            // connection.MetaInformation.
            connection = connectionToLoad;

            FillGender();
            FillPrefix();
            FillCountry();

            SetControlStates();
        }

        /// <summary>
        /// Switches the page to read-only and re-evaluates the action buttons from the current
        /// text. The credentials button stays usable only while a connection is loaded.
        /// </summary>
        public void SetViewMode()
        {
            isViewMode = true;
            butCredentials.Sensitive = connection != null;
            butViewMap.Sensitive = !string.IsNullOrEmpty(txtAddress.Buffer.Text);
            butEmailContact.Sensitive = !string.IsNullOrEmpty(txtEmail.Text);
            butCallSkype.Sensitive = !string.IsNullOrEmpty(txtSkype.Text);
            butOpenWebsite.Sensitive = !string.IsNullOrEmpty(this.txtWebsite.Text);
        }

        /// <summary>
        /// The store is cleared before PopulateLocalized refills it, so reloads do not duplicate
        /// rows; the row equal to the stored gender is selected.
        /// </summary>
        private void FillGender()
        {
            (cbGender.Model as ListStore)?.Clear();
            EnumHelper.PopulateLocalized<Gender>(cbGender, value => value == connection.MetaInformation.Gender);
        }

        private void FillPrefix()
        {
            // This is null when the model is not a ListStore; the appends are then skipped and
            // SetActiveIter gets TreeIter.Zero.
            ListStore store = cbPrefix.Model as ListStore;

            store?.Clear();

            foreach (string prefix in new[]
            {
                BusinessResources.Title_Mr,
                BusinessResources.Title_Ms,
                BusinessResources.Title_Mrs,
                BusinessResources.Title_Miss,
                BusinessResources.Title_Dr
            })
            {
                if (connection.MetaInformation.Prefix == prefix)
                {
                    // For example, a stored prefix equal to Title_Dr selects that row, while a
                    // custom value such as "Prof." matches no row and appears only in txtPrefix.
                    cbPrefix.SetActiveIter(store?.AppendValues(prefix) ?? TreeIter.Zero);
                }
                else
                {
                    store?.AppendValues(prefix);
                }
            }

            // The entry always takes the loaded contact's prefix, so text from a previously loaded
            // contact is not kept on a reload.
            txtPrefix.Text = connection.MetaInformation.Prefix ?? string.Empty;
        }

        private void FillCountry()
        {
            // Same pattern as FillPrefix, with the list taken from CountryManager.Countries and
            // matched by country name.
            ListStore store = cbCountry.Model as ListStore;

            store?.Clear();

            foreach (CountryInfo info in CountryManager.Countries)
            {
                if (connection.MetaInformation.Country == info.CountryName)
                {
                    cbCountry.SetActiveIter(store?.AppendValues(info.CountryName) ?? TreeIter.Zero);
                }
                else
                {
                    store?.AppendValues(info.CountryName);
                }
            }

            // txtCountry is filled only here, so when no connection is loaded it keeps its earlier
            // text.
            txtCountry.Text = connection.MetaInformation.Country ?? string.Empty;
        }

        /* Events */
        private void OnCredentials(object sender, EventArgs args)
        {
            // Passes the held credentialInfo and the view-mode flag to the credentials editor;
            // Save later writes that object back to the metadata.
            ContactTypeManager.EditContactCredentials(credentialInfo, isViewMode);
        }

        private void OnBirthday(object sender, EventArgs args)
        {
            // Opens the calendar on the working date, which is today when no birthday was stored.
            calDateSelection.Date = birthdayDateTime;

            popOverDateSelection.RelativeTo = butBirthday;
            popOverDateSelection.Show();
        }

        private void OnDaySelected(object sender, EventArgs args)
        {
            // Picking a day updates the date and the label but does not tick chkBirthday, so Save
            // ignores the date while the box is unchecked.
            birthdayDateTime = calDateSelection.Date;

            butBirthday.Label = birthdayDateTime.ToShortDateString();

            popOverDateSelection.Hide();
        }

        private void OnBirthdayCheck(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnTextChanged(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnVisitWebsite(object sender, EventArgs args)
        {
            // There is no empty check here; SetControlStates disables the button while the website
            // field is empty.
            WebBrowserService.OpenBrowser(txtWebsite.Text);
        }

        private void OnEmail(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(txtEmail.Text))
                return;

            // The subject and body come from the option templates, with variables resolved against
            // this connection.
            ProtocolHandlerHelper.MailTo(txtEmail.Text, VariableManager.ReplaceVariables(OptionManager.Options.DefaultMailToSubject, false, false, connection),
                VariableManager.ReplaceVariables(OptionManager.Options.DefaultMailToBody, false, false, connection));

            // Logs the mail action on the connection, naming the address used.
            LogManager.LogConnectionInformation(connection, string.Format(BusinessResources.LogMessage_EmailCreatedForX, txtEmail.Text));
        }

        private void OnMap(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(txtAddress.Buffer.Text))
                return;

            // Only the address, zip code and city are passed to the map; state and country are not
            // used.
            BusinessHelper.OpenMap(txtAddress.Buffer.Text, txtZipCode.Text, txtCity.Text);
        }

        private void OnSkype(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(txtSkype.Text))
                return;

            ProtocolHandlerHelper.Skype(txtSkype.Text);
        }

        /// <summary>
        /// View mode disables every widget in the size group. The birthday button also needs the
        /// checkbox to be both checked and sensitive, so a disabled checkbox locks the date. The
        /// four action buttons depend only on whether their fields have text.
        /// </summary>
        private void SetControlStates()
        {
            sgWidgets.Widgets.ForEach(widget => widget.Sensitive = !isViewMode);
            butBirthday.Sensitive = chkBirthday.Active && chkBirthday.Sensitive;
            butViewMap.Sensitive = !string.IsNullOrEmpty(txtAddress.Buffer.Text);
            butEmailContact.Sensitive = !string.IsNullOrEmpty(txtEmail.Text);
            butCallSkype.Sensitive = !string.IsNullOrEmpty(txtSkype.Text);
            butOpenWebsite.Sensitive = !string.IsNullOrEmpty(txtWebsite.Text);
        }
    }
}
