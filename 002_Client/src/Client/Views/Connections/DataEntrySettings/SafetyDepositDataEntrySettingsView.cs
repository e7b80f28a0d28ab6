/*
 * Edits the safe-deposit fields of a connection's data entry: the constructor loads them into the
 * widgets and Save, which always returns true, writes them back. The box number and passcode use
 * PasswordEntry wrappers that are both tied to the same butVisibility button.
 */
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using System;
using Builder = Gtk.Builder;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntrySafeDepositConnectionTypeDescriptor))]
    public class SafetyDepositDataEntrySettingsView : BaseConnectionSettingsView
    {
        [Builder.Object] private readonly Entry txtInstitution;
        /// <summary>
        /// A multi-line address field, read and written through its Buffer.Text.
        /// </summary>
        [Builder.Object] private readonly TextView txtVwAddress;
        [Builder.Object] private readonly Entry txtCustomerServiceNumber;
        private readonly PasswordEntry txtBoxNumber;
        private readonly PasswordEntry txtPasscode;

        private readonly Connection connection;

        public SafetyDepositDataEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private SafetyDepositDataEntrySettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();

            this.connection = connection;

            // The visibility button wrapper is not kept; both password entries take the same
            // button from the builder.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibility"));
            this.txtBoxNumber = new PasswordEntry(builder.GetRawOwnedObject("txtBoxNumber"), builder.GetObject("butVisibility") as Button) { TouchConnection = this.connection };
            this.txtPasscode = new PasswordEntry(builder.GetRawOwnedObject("txtPasscode"), builder.GetObject("butVisibility") as Button) { TouchConnection = this.connection };

            this.txtInstitution.Text = connection.DataEntry.SafeDepositInstitution;
            this.txtVwAddress.Buffer.Text = connection.DataEntry.SafeDepositAddress;
            this.txtCustomerServiceNumber.Text = connection.DataEntry.SafeDepositCustomerServiceNumber;
            this.txtBoxNumber.Password = connection.DataEntry.SafeDepositBoxNumber;
            this.txtPasscode.Password = connection.DataEntry.SafeDepositPasscode;
        }

        public override bool Save()
        {
            this.connection.DataEntry.SafeDepositInstitution = this.txtInstitution.Text;
            this.connection.DataEntry.SafeDepositAddress = this.txtVwAddress.Buffer.Text;
            this.connection.DataEntry.SafeDepositCustomerServiceNumber = this.txtCustomerServiceNumber.Text;
            this.connection.DataEntry.SafeDepositBoxNumber = this.txtBoxNumber.Password;
            this.connection.DataEntry.SafeDepositPasscode = this.txtPasscode.Password;
            return true;
        }
    }
}
