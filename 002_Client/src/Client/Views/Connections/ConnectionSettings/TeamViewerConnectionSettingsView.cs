/*
 * Builds the settings page for a TeamViewer-type connection from a Gtk builder, fills its widgets
 * from connection.TeamViewer and writes them back when Save is called. The public constructor
 * creates the builder and passes it to the private one, which binds the [Builder.Object] fields,
 * wraps the password entry in PasswordEntry and strength widgets, then loads the stored values.
 * OptionChanged reacts to options signalled from other pages by switching widget sensitivity, and
 * Save reads that sensitivity to decide whether the ID and the prompt flag are kept or cleared.
 * OnAlwaysAskPassword and ShowPasswordGenerator have no caller in this class; their (object,
 * EventArgs) signature fits the signal wiring done by builder.Autoconnect.
 */
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Connections;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
    [EditorForTypeDescriptor(typeof(TeamViewerConnectionTypeDescriptor))]
    public class TeamViewerConnectionSettingsView : BaseConnectionSettingsView, IOptionChangeAware
    {
        [Builder.Object] private readonly Entry txtId;
        [Builder.Object] private readonly CheckButton chkAlwaysAskPassword;
        [Builder.Object] private readonly ComboBox cbConnectionType;
        [Builder.Object] private readonly SpinButton sbWaitTime;
        [Builder.Object] private readonly Button butShowPassword;
        [Builder.Object] private readonly Button butPasswordGen;

        private readonly PasswordEntry txtPassword;
        private readonly Connection connection;

        public TeamViewerConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        { }

        /// <summary>
        /// Autoconnect must run before anything else, because it fills the [Builder.Object] fields
        /// that LoadSettings and the handlers read; until then those fields are null.
        /// </summary>
        private TeamViewerConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // The visibility button wraps the same butShowPassword widget that is handed to
            // PasswordEntry on the next line; the wrapper object is not kept in a field.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butShowPassword"));
            // txtPassword is built here rather than bound by the builder, so it has to be assigned
            // before LoadSettings sets its Password.
            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), builder.GetObject("butShowPassword") as Button) { TouchConnection = this.connection };
            new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"), txtPassword);

            this.LoadSettings(connection);
        }

        private bool UseHostRepository { get; set; }

        /// <summary>
        /// Option names other than the two handled, or values of the wrong type, are ignored and
        /// leave the widgets unchanged.
        /// </summary>
        public void OptionChanged(string optionName, object option)
        {
            switch (optionName)
            {
                case "CredentialConnectionID":

                    if (!(option is CredentialSourceMode type))
                    {
                        break;
                    }

                    // Password controls are enabled only for the entry's own credentials (the
                    // General page's Empty); any other source mode disables them.
                    var embedded = type == CredentialSourceMode.Empty;

                    txtPassword.Sensitive = embedded;
                    butPasswordGen.Sensitive = embedded;
                    butShowPassword.Sensitive = embedded;
                    chkAlwaysAskPassword.Sensitive = embedded;
                    break;
                case "UseHostRepository":

                    if (!(option is bool))
                    {
                        break;
                    }

                    var useHostRepository = (bool)option;

                    this.UseHostRepository = useHostRepository;
                    // When the host repository supplies the entry, the ID box is disabled, and
                    // Save then stores an empty ID.
                    txtId.Sensitive = !useHostRepository;
                    break;
            }
        }

        public override bool Save()
        {
            // A disabled ID box saves an empty ID, even if text was typed earlier;
            // PromptForPassword is true only when the checkbox is both enabled and ticked, so a
            // credential source other than Empty always saves false.
            connection.TeamViewer.ID = txtId.Sensitive ? txtId.Text : string.Empty;
            connection.TeamViewer.PromptForPassword = chkAlwaysAskPassword.Sensitive && chkAlwaysAskPassword.Active;

            // This test reads Active alone, so a ticked box clears the stored password even when
            // OptionChanged has disabled the checkbox.
            if (chkAlwaysAskPassword.Active)
            {
                connection.TeamViewer.Password = string.Empty;
            }
            else
            {
                connection.TeamViewer.Password = txtPassword.Password;
            }

            // Column 1 of the combo model is read as the enum value; with no active row the
            // previous ConnectionType is kept.
            if (this.cbConnectionType.GetActiveIter(out var item))
            {
                this.connection.TeamViewer.ConnectionType = (TeamViewerConnectionType)this.cbConnectionType.Model.GetValue(item, 1);
            }

            connection.TeamViewer.WaitTime = this.sbWaitTime.ValueAsInt;
            // No validation happens here, so this view never blocks the save.
            return true;
        }

        void LoadSettings(Connection connection)
        {
            // The combo gets every TeamViewerConnectionType, and the predicate selects the row
            // equal to the stored type.
            EnumHelper.PopulateLocalized<TeamViewerConnectionType>(cbConnectionType, (value) => value == connection.TeamViewer.ConnectionType);
            sbWaitTime.Value = this.connection.TeamViewer.WaitTime;
            txtId.Text = this.connection.TeamViewer.ID;
            txtPassword.Password = this.connection.TeamViewer.Password;
            chkAlwaysAskPassword.Active = connection.TeamViewer.PromptForPassword;
        }

        void ShowPasswordGenerator(object sender, System.EventArgs args)
        {
            var pwd = UIManager.ShowPasswordGenerator(true);
            // A null or empty result from the generator keeps the current password.
            this.txtPassword.Password = !string.IsNullOrEmpty(pwd) ? pwd : this.txtPassword.Password;
        }

        void OnAlwaysAskPassword(object sender, System.EventArgs args)
        {
            // Ticking the box disables the password entry, generator and show button; unticking
            // enables all three again, whatever credential source OptionChanged last applied.
            this.butShowPassword.Sensitive = this.butPasswordGen.Sensitive = this.txtPassword.Sensitive = !this.chkAlwaysAskPassword.Active;
        }
    }
}
