/*
 * Maps the bank fields of a data entry connection to form widgets. The constructor copies each
 * DataEntry bank property into its own entry, and Save copies every one back with no validation,
 * always returning true. The PIN goes through a PasswordEntry paired with a visibility button,
 * while the address uses a multi-line text view and the remaining fields plain entries.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryBankConnectionTypeDescriptor))]
    public class BankDataEntrySettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// Wrapper for the PIN field; the value is read and written through Password, not Text.
        /// </summary>
        private readonly Client.Views.Controls.PasswordEntry txtPIN;
        /// <summary>
        /// Kept so Save writes back into the same connection object the constructor read from.
        /// </summary>
        private readonly Connection dataEntryConnection;

#pragma warning disable 0649, 0169
		[Builder.Object] private readonly Entry txtBankName;
		[Builder.Object] private readonly Entry txtBankBranch;
		[Builder.Object] private readonly Entry txtAccountType;
		[Builder.Object] private readonly Entry txtAccountOwner;
		[Builder.Object] private readonly Entry txtAccountNumber;
		[Builder.Object] private readonly Entry txtRoutingNumber;
		[Builder.Object] private readonly Entry txtSWIFT;
		[Builder.Object] private readonly Entry txtPhone;
		[Builder.Object] private readonly Entry txtContact;
		[Builder.Object] private readonly TextView txtAddress;
#pragma warning restore 0649, 0169

        public BankDataEntrySettingsView(Connection dataEntryConnection) : this(dataEntryConnection, BuilderHelper.CreateBuilder())
        {
        }

        private BankDataEntrySettingsView(Connection dataEntryConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect must run before the assignments below, because it binds the
            // Builder.Object fields.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.dataEntryConnection = dataEntryConnection;
            // The PasswordVisibilityButton is built on the butVisibility widget and not stored;
            // the same widget is fetched again and handed to the PIN entry.
            _ = new PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibility"));
            this.txtPIN = new Client.Views.Controls.PasswordEntry(builder.GetRawOwnedObject("txtPIN"), builder.GetObject("butVisibility") as Button) { TouchConnection = this.dataEntryConnection };

            // Each property is copied straight into its widget with no conversion; txtAddress is a
            // TextView, so it is set through its Buffer.
            this.txtBankName.Text = dataEntryConnection.DataEntry.BankName;
            this.txtBankBranch.Text = dataEntryConnection.DataEntry.BankBranch;
            this.txtAccountType.Text = dataEntryConnection.DataEntry.BankAccountType;
            this.txtAccountOwner.Text = dataEntryConnection.DataEntry.BankAccountOwner;
            this.txtAccountNumber.Text = dataEntryConnection.DataEntry.BankAccountNumber;
            this.txtRoutingNumber.Text = dataEntryConnection.DataEntry.BankRoutingNumber;
            this.txtPIN.Password = dataEntryConnection.DataEntry.BankPin;
            this.txtSWIFT.Text = dataEntryConnection.DataEntry.BankSWIFT;
            this.txtPhone.Text = dataEntryConnection.DataEntry.BankPhone;
            this.txtContact.Text = dataEntryConnection.DataEntry.BankContact;
            this.txtAddress.Buffer.Text = dataEntryConnection.DataEntry.BankAccountAddress;
        }

        /// <summary>
        /// Every field is written back as shown, empty strings included, so clearing a box clears
        /// the stored value.
        /// </summary>
        public override bool Save()
        {
            this.dataEntryConnection.DataEntry.BankName = this.txtBankName.Text;
            this.dataEntryConnection.DataEntry.BankBranch = this.txtBankBranch.Text;
            this.dataEntryConnection.DataEntry.BankAccountType = this.txtAccountType.Text;
            this.dataEntryConnection.DataEntry.BankAccountOwner = this.txtAccountOwner.Text;
            this.dataEntryConnection.DataEntry.BankAccountNumber = this.txtAccountNumber.Text;
            this.dataEntryConnection.DataEntry.BankRoutingNumber = this.txtRoutingNumber.Text;
            this.dataEntryConnection.DataEntry.BankPin = this.txtPIN.Password;
            this.dataEntryConnection.DataEntry.BankSWIFT = this.txtSWIFT.Text;
            this.dataEntryConnection.DataEntry.BankPhone = this.txtPhone.Text;
            this.dataEntryConnection.DataEntry.BankContact = this.txtContact.Text;
            this.dataEntryConnection.DataEntry.BankAccountAddress = this.txtAddress.Buffer.Text;

            return true;
        }
    }
}
