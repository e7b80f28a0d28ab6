/*
 * Edits the credit-card fields of a data entry connection in a GTK form loaded from a builder
 * definition. The constructor binds the widgets and wraps the sensitive fields in PasswordEntry
 * controls with reveal buttons. LoadSettings then copies the stored values from
 * connection.DataEntry into the form. Save copies them back, or blanks the main card fields when
 * the entry carries no credit-card type info. The connection passed in is read and written in
 * place, and Save always reports success.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
	[EditorForTypeDescriptor(typeof(DataEntryCreditCardConnectionTypeDescriptor))]
	public class CreditCardDataEntrySettingsView: BaseConnectionSettingsView
	{
		#region Fields

		/// <summary>
		/// Fields marked Builder.Object are filled by Autoconnect in the constructor and are null
		/// before that call.
		/// </summary>
		[Builder.Object] private readonly Entry txtCardOwner;
		[Builder.Object] private readonly ComboBox cbCardType;
		[Builder.Object] private readonly ListStore cardTypeStore;
		[Builder.Object] private readonly Label lblValidFrom;
		[Builder.Object] private readonly Label lblExpiration;
		[Builder.Object] private readonly Entry txtBank;
		[Builder.Object] private readonly Entry txtCustomerServicePhone;
		[Builder.Object] private readonly Entry txtInternationalServicePhone;
		[Builder.Object] private readonly SizeGroup sgVisibility;
		/// <summary>
		/// These entries are built by hand in the constructor from builder widgets, since each
		/// wraps a raw entry and, for most, a reveal button.
		/// </summary>
		private readonly PasswordEntry txtCardNumber;
		private readonly PasswordEntry txtValidFromMonth;
		private readonly PasswordEntry txtValidFromYear;
		private readonly PasswordEntry txtExpirationMonth;
		private readonly PasswordEntry txtExpirationYear;
		private readonly PasswordEntry txtCVC;
		private readonly PasswordEntry txtPIN;
		private readonly PasswordEntry txtPassword;
		private readonly PasswordEntry txtVerifiedBy;
		private readonly PasswordEntry txtSecureCode;
		private readonly Connection connection;
		/// <summary>
		/// These names are offered as suggestions in cbCardType. Save reads the combo's entry text,
		/// so a value typed outside this list is stored as typed.
		/// </summary>
		private static readonly string[] CREDIT_CARD_TYPES = { "American Express", "Diner's Club", "Discover", "JCB", "MasterCard", "Visa" };

		#endregion

		/// <summary>
		/// Creates the builder for this view and hands it to the private constructor, whose base
		/// call takes MainWidget from it.
		/// </summary>
		public CreditCardDataEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/DataEntrySettings/CreditCardDataEntrySettingsView.cs")) { }
		private CreditCardDataEntrySettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			// Autoconnect must come first: the label and entry fields used below are only set once
			// it has run.
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.connection = connection;

			// Each named reveal button gets its PasswordVisibilityButton behaviour here, before
			// the PasswordEntry controls that are linked to the same buttons are created.
			new Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibilityCardNumber"));
			new Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibilityValid"));
			new Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibilityExpiration"));
			new Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibilityValidation"));
			new Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibilityPin"));
			new Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibilityPassword"));
			new Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibilityVerifiedBy"));
			new Controls.PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibilitySecureCode"));

			txtCardNumber = new PasswordEntry(builder.GetRawOwnedObject("txtCardNumber"), builder.GetObject("butVisibilityCardNumber") as Button)
			{TouchConnection = this.connection};
			txtValidFromMonth = new PasswordEntry(builder.GetRawOwnedObject("txtValidFromMonth"), builder.GetObject("butVisibilityValid") as Button)
			{TouchConnection = this.connection};
			// The year entries get no button of their own; they are shown or hidden together with
			// their month entry through the handlers set below.
			txtValidFromYear = new PasswordEntry(builder.GetRawOwnedObject("txtValidFromYear"));
			txtExpirationMonth = new PasswordEntry(builder.GetRawOwnedObject("txtExpirationMonth"), builder.GetObject("butVisibilityExpiration") as Button)
			{TouchConnection = this.connection};
			txtExpirationYear = new PasswordEntry(builder.GetRawOwnedObject("txtExpirationYear"));
			txtCVC = new PasswordEntry(builder.GetRawOwnedObject("txtCVC"), builder.GetObject("butVisibilityValidation") as Button)
			{TouchConnection = this.connection};
			txtPIN = new PasswordEntry(builder.GetRawOwnedObject("txtPIN"), builder.GetObject("butVisibilityPin") as Button)
			{TouchConnection = this.connection};
			txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butVisibilityPassword") as Button)
			{TouchConnection = this.connection};
			txtVerifiedBy = new PasswordEntry(builder.GetRawOwnedObject("txtVerifiedBy"), builder.GetObject("butVisibilityVerifiedBy") as Button)
			{TouchConnection = this.connection};
			txtSecureCode = new PasswordEntry(builder.GetRawOwnedObject("txtSecureCode"), builder.GetObject("butVisibilitySecureCode") as Button)
			{TouchConnection = this.connection};

			// Appends the date format hint, in parentheses, after each date label's translated
			// text.
			lblValidFrom.Text += " (" + UIResources.lblCreditCardDateFormat + ")";
			lblExpiration.Text += " (" + UIResources.lblCreditCardDateFormat + ")";

			// When a month entry is revealed or hidden, the matching year entry is forced to the
			// same state, so month and year are never shown apart.
			txtValidFromMonth.IsVisibilityChanged += (o => txtValidFromYear.ForceReveal(txtValidFromMonth.Visibility));
			txtExpirationMonth.IsVisibilityChanged += (o => txtExpirationYear.ForceReveal(txtExpirationMonth.Visibility));

			// Stored values are loaded before the Changed handlers are attached, so filling the
			// entries raises no date-changed calls.
			LoadSettings();

			txtValidFromMonth.Changed += OnDateChanged;
			txtValidFromYear.Changed += OnDateChanged;
			txtExpirationMonth.Changed += OnDateChanged;
			txtExpirationYear.Changed += OnDateChanged;
		}

		/// <summary>
		/// Writes the form back into connection.DataEntry in place and returns true in every case.
		/// </summary>
		public override bool Save()
		{
			// These two values are set on every save, in both branches below: the unsafe PIN copy
			// is cleared and sensitive values are marked hidden.
			this.connection.DataEntry.UnsafeCreditCardPin = string.Empty;
			this.connection.DataEntry.CreditCardHideSensitive = true;

			// With no credit-card type info on the entry, seven card fields are blanked instead of
			// taken from the form. The valid-from, password, verified-by, secure-code, bank and
			// phone values keep whatever they held.
			if (this.connection.DataEntry.ConnectionTypeInfos.FirstOrDefault(typeInfo => typeInfo.DataEntryConnectionType == DataEntryConnectionType.CreditCard) == null)
			{
				this.connection.DataEntry.CreditCardOwner = string.Empty;
				this.connection.DataEntry.CreditCardNumber = string.Empty;
				this.connection.DataEntry.CreditCardSecurity = string.Empty;
				this.connection.DataEntry.CreditCardExpirationMonth = string.Empty;
				this.connection.DataEntry.CreditCardExpirationYear = string.Empty;
				this.connection.DataEntry.CreditCardType = string.Empty;
				this.connection.DataEntry.CreditCardPin = string.Empty;
			}
			else
			{
				this.connection.DataEntry.CreditCardOwner = txtCardOwner.Text;
				// Takes the combo entry's text, not the selected row, so both a picked and a typed
				// card type are kept.
				this.connection.DataEntry.CreditCardType = cbCardType.Entry.Buffer.Text;
				this.connection.DataEntry.CreditCardNumber = txtCardNumber.Password;
				this.connection.DataEntry.CreditCardValidFromMonth = txtValidFromMonth.Password;
				this.connection.DataEntry.CreditCardValidFromYear = txtValidFromYear.Password;
				this.connection.DataEntry.CreditCardExpirationMonth = txtExpirationMonth.Password;
				this.connection.DataEntry.CreditCardExpirationYear = txtExpirationYear.Password;
				this.connection.DataEntry.CreditCardSecurity = txtCVC.Password;
				this.connection.DataEntry.CreditCardPin = txtPIN.Password;
				this.connection.DataEntry.CreditCardPassword = txtPassword.Password;
				this.connection.DataEntry.CreditCardVerifiedBy = txtVerifiedBy.Password;
				this.connection.DataEntry.CreditCardSecureCode = txtSecureCode.Password;
				this.connection.DataEntry.CreditCardIssuingBank = txtBank.Text;
				this.connection.DataEntry.CreditCardCustomerServicePhone = txtCustomerServicePhone.Text;
				this.connection.DataEntry.CreditCardInternationalServicePhone =
					txtInternationalServicePhone.Text;
			}

			return true;
		}

		/// <summary>
		/// Fills the suggestion list and copies each stored card value into its widget. It is
		/// called only from the constructor, so the list is appended once.
		/// </summary>
		private void LoadSettings()
		{
			CREDIT_CARD_TYPES.ForEach(value => cardTypeStore.AppendValues(value));

			txtCardOwner.Text = connection.DataEntry.CreditCardOwner;
			// Sets the entry text directly, so a stored type that is not one of CREDIT_CARD_TYPES
			// still shows.
			cbCardType.Entry.Buffer.Text = connection.DataEntry.CreditCardType;
			txtCardNumber.Password = connection.DataEntry.CreditCardNumber;
			txtValidFromMonth.Password = connection.DataEntry.CreditCardValidFromMonth;
			txtValidFromYear.Password = connection.DataEntry.CreditCardValidFromYear;
			txtExpirationMonth.Password = connection.DataEntry.CreditCardExpirationMonth;
			txtExpirationYear.Password = connection.DataEntry.CreditCardExpirationYear;
			txtCVC.Password = connection.DataEntry.CreditCardSecurity;
			txtPIN.Password = connection.DataEntry.CreditCardPin;
			txtPassword.Password = connection.DataEntry.CreditCardPassword;
			txtVerifiedBy.Password = connection.DataEntry.CreditCardVerifiedBy;
			txtSecureCode.Password = connection.DataEntry.CreditCardSecureCode;
			txtBank.Text = connection.DataEntry.CreditCardIssuingBank;
			txtCustomerServicePhone.Text = connection.DataEntry.CreditCardCustomerServicePhone;
			txtInternationalServicePhone.Text = connection.DataEntry.CreditCardInternationalServicePhone;
		}

		private void OnDateChanged(object sender, EventArgs args)
		{
		}
	}
}
