/*
 * Edits the passport fields of a connection's data entry. The constructor copies the stored values
 * into the widgets, fills the gender combo from localized Gender values, and fills the country
 * list from CountryManager.Countries, selecting the stored choices. Save writes them back.
 */
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Builder = Gtk.Builder;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryPassportConnectionTypeDescriptor))]
    public class PassportDataEntrySettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// storeCountries rows are appended as (CountryName, CountryInfo), so index 1 holds the
        /// CountryInfo object.
        /// </summary>
        private const int COUNTRY_VALUE_COLUMN = 1;
        private const int GENDER_VALUE_COLUMN = 1;

        [Builder.Object] private readonly Calendar calExpiration;
        [Builder.Object] private readonly ComboBox cbCountry;
        [Builder.Object] private readonly ComboBox cbGender;
        [Builder.Object] private readonly Entry txtLastName;
        [Builder.Object] private readonly Entry txtFirstName;
        [Builder.Object] private readonly Entry txtMiddleName;
        [Builder.Object] private readonly ListStore storeCountries;

        private readonly PasswordEntry txtPassportNumber;

        private readonly Connection dataEntryConnection;

        public PassportDataEntrySettingsView(Connection dataEntryConnection) : this(dataEntryConnection, BuilderHelper.CreateBuilder())
        {
        }

        private PassportDataEntrySettingsView(Connection dataEntryConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();
            this.dataEntryConnection = dataEntryConnection;

            // The PasswordVisibilityButton is not kept; the same butVisibility button is then
            // passed to the PasswordEntry.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibility"));
            this.txtPassportNumber = new PasswordEntry(builder.GetRawOwnedObject("txtPassportNumber"), builder.GetObject("butVisibility") as Button) { TouchConnection = this.dataEntryConnection };

            this.txtFirstName.Text = dataEntryConnection.DataEntry.PassportFirstName;
            this.txtMiddleName.Text = dataEntryConnection.DataEntry.PassportMiddleName;
            this.txtLastName.Text = dataEntryConnection.DataEntry.PassportLastName;
            this.txtPassportNumber.Password = dataEntryConnection.DataEntry.PassportNumber;
            // DateTime.MinValue is treated as unset and the calendar shows today, so a later Save
            // stores today's date in that case.
            this.calExpiration.Date = dataEntryConnection.DataEntry.PassportExpiration == System.DateTime.MinValue ? System.DateTime.Today : dataEntryConnection.DataEntry.PassportExpiration;

            EnumHelper.PopulateLocalized<Gender>(this.cbGender, foo => foo == dataEntryConnection.DataEntry.PassportGender);

            // If no country code matches, no country is active and Save returns false.
            foreach (var country in CountryManager.Countries)
            {
                var iter = this.storeCountries.AppendValues(country.CountryName, country);

                if (this.dataEntryConnection.DataEntry.PassportCountryCode == country.CountryCode)
                {
                    this.cbCountry.SetActiveIter(iter);
                }
            }
        }

        /// <summary>
        /// The text fields and expiration are written before the country and gender checks, so a
        /// false return still leaves those fields updated.
        /// </summary>
        public override bool Save()
        {
            this.dataEntryConnection.DataEntry.PassportFirstName = this.txtFirstName.Text;
            this.dataEntryConnection.DataEntry.PassportMiddleName = this.txtMiddleName.Text;
            this.dataEntryConnection.DataEntry.PassportLastName = this.txtLastName.Text;
            this.dataEntryConnection.DataEntry.PassportNumber = this.txtPassportNumber.Password;
            this.dataEntryConnection.DataEntry.PassportExpiration = this.calExpiration.Date;

            if (!this.cbCountry.GetActiveIter(out var iter))
                return false;

            this.dataEntryConnection.DataEntry.PassportCountryCode = ((CountryInfo)this.storeCountries.GetValue(iter, COUNTRY_VALUE_COLUMN)).CountryCode;

            if (!this.cbGender.GetActiveIter(out iter))
                return false;

            this.dataEntryConnection.DataEntry.PassportGender = (Gender)this.cbGender.Model.GetValue(iter, GENDER_VALUE_COLUMN);
            return true;
        }
    }
}
