/*
 * Edits the Apple Remote Desktop settings of a connection, which are stored in its VNC settings,
 * through a Gtk page built from a Builder layout. The constructor loads the widgets and fills them
 * from connection.VNC through LoadSettings. While the page is open, OptionChanged receives notices
 * from other pages and turns the credential and host controls on or off. The event handlers update
 * the host text, the password and the private port field. Save then writes the controls and that
 * port field back to connection.VNC, and it clears credential and host values whose controls were
 * disabled by earlier OptionChanged calls.
 */
using System;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager;

using Client.Windows.Select;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Helpers;

using Gtk;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views.Connections.ConnectionSettings
{
    [EditorForTypeDescriptor(typeof(AppleRemoteDesktopConnectionTypeDescriptor))]
    public partial class ARDConnectionSettingsView : BaseConnectionSettingsView, IOptionChangeAware
	{
		/// <summary>
		/// Used as the port whenever the stored port is not positive, and to decide whether the
		/// port button shows its translated text or a number.
		/// </summary>
		private const int DEFAULT_PORT = 5900;

		#region UI

		/// <summary>
		/// Its label shows the current port; the port value itself lives in the port field, not in
		/// this button.
		/// </summary>
		[Builder.Object] readonly Button btnPort;
		[Builder.Object] readonly Gtk.Button butPasswordGenerator;
        [Builder.Object] readonly Gtk.Button butRevealPassword;
        [Builder.Object] readonly Gtk.Button butBrowseHost;

        [Builder.Object] readonly Entry txtHost;
        [Builder.Object] readonly Entry txtUsername;
        /// <summary>
        /// Not bound by Builder.Object: the constructor wraps the raw widget together with
        /// butRevealPassword after autoconnecting.
        /// </summary>
        readonly PasswordEntry txtPassword;

        [Builder.Object] readonly CheckButton chkScaled;
        [Builder.Object] readonly CheckButton chkViewOnly;
        [Builder.Object] readonly CheckButton chkRequestSharedSession;
        [Builder.Object] readonly CheckButton chkDisableClipboard;
        [Builder.Object] readonly CheckButton chkEmulateThreeButton;
        [Builder.Object] readonly CheckButton chkSwapMouseButtons;

        [Builder.Object] readonly ComboBox cbScreen;
        [Builder.Object] readonly ComboBox cbAuthenticationType;
        [Builder.Object] readonly ComboBox cbPreferredEncoding;
        [Builder.Object] readonly ComboBox cbMouseCursor;
        [Builder.Object] readonly ComboBox cbAlt;
        [Builder.Object] readonly ComboBox cbControl;
        [Builder.Object] readonly ComboBox cbShift;
        [Builder.Object] readonly ComboBox cbWindows;
        [Builder.Object] readonly ComboBox cbCommand;

        [Builder.Object] readonly SpinButton sbCustomCompressionLevel;
        [Builder.Object] readonly SpinButton sbJPEGCompressionLevel;
        [Builder.Object] readonly SpinButton sbDisplayNo;

        [Builder.Object] readonly RadioButton rbAskOtherLoginToShareDisplay;
        [Builder.Object] readonly RadioButton rbShareTheDisplay;
        [Builder.Object] readonly RadioButton rbConnectToVirtualDisplay;

        [Builder.Object] readonly Box boxPort;

        [Builder.Object] readonly Label lblDisplayNo;

		#endregion

		readonly VNCKeySymbol[] availableVNCKeys;

		readonly Connection connection;

		/// <summary>
		/// Shared by LoadSettings, PortGenerator, SelectPort and Save, and never read back from
		/// btnPort's label.
		/// </summary>
		int port;

        /// <summary>
        /// Each page gets its own new builder, so its widgets are not shared with another page.
        /// </summary>
        public ARDConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder()) { }

        /// <summary>
        /// The combos offer the authentication types the ARD session knows (its own three, MS
        /// logon, UltraVNC and plain VNC), each once: the names the VNC session uses are the same values.
        /// </summary>
        private ARDConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Must run first: every Builder.Object field used below, including butRevealPassword
            // for the password entry, is null until this call.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"), butRevealPassword) { TouchConnection = connection };

            this.connection = connection;

            // The four modifier combos all offer this same fixed list, as in the VNC settings.
            this.availableVNCKeys = new VNCKeySymbol[]
            {
                VNCKeySymbol.None,
                VNCKeySymbol.Alt,
                VNCKeySymbol.Ctrl,
                VNCKeySymbol.Shift,
                VNCKeySymbol.Windows
            };
            // Runs last because it reads availableVNCKeys and fills widgets that must already be
            // bound.
            LoadSettings(connection);
        }

		/// <summary>
		/// Starts as false and changes only through OptionChanged; Save uses it to allow an empty
		/// host.
		/// </summary>
		private bool UseHostRepository { get; set; }

		#region implement IOptionChangeAware

		/// <summary>
		/// Unknown option names, and values of the wrong type, are ignored without changing any
		/// control.
		/// </summary>
		public void OptionChanged(string optionName, object option)
		{
			switch (optionName)
			{
				// The General page's Empty means this connection holds its own credentials, so
				// only then are the credential fields and their buttons editable.
				case "CredentialConnectionID":
                    if (option is CredentialSourceMode)
					{
                        CredentialSourceMode type = (CredentialSourceMode)option;
						// Any mode other than Empty, for example a credential taken from another
						// entry, disables all four controls, and Save then stores empty
						// credentials.
						bool credentialEnabled = (type == CredentialSourceMode.Empty);
						txtUsername.Sensitive = credentialEnabled;
						txtPassword.Sensitive = credentialEnabled;

						butPasswordGenerator.Sensitive = credentialEnabled;
						butRevealPassword.Sensitive = credentialEnabled;
					}
					break;
				case "UseHostRepository":
					if (option is bool)
					{
						bool b = (bool)option;
						UseHostRepository = b;
						// With a host repository the host field and its browse button are locked,
						// and Save stores an empty host.
						txtHost.Sensitive = !b;
						butBrowseHost.Sensitive = !b;
					}
					break;
			}
		}

		#endregion

		#region implement abstract methods

		/// <summary>
		/// Returns false without changing the connection when the full editor's connection has no host and no
		/// host repository; otherwise writes every control back into connection.VNC and returns
		/// true.
		/// </summary>
		public override bool Save()
		{
			// The check applies only to new connections: when an existing connection is edited, an
			// empty host passes and is saved.
			if (ConnectionEditMode == ConnectionEditMode.NEW && string.IsNullOrEmpty(txtHost.Text) && !UseHostRepository)
			{
				UIManager.ShowErrorMessage(MsgResources.TheHostIsRequired);
				return false;
			}

			// A disabled field is also cleared in the control itself, so the page and
			// connection.VNC show the same empty value.
			txtUsername.Text = txtUsername.Sensitive ? txtUsername.Text : string.Empty;
			txtPassword.Password = txtPassword.Sensitive ? txtPassword.Password : string.Empty;
			connection.VNC.Host = txtHost.Sensitive ? txtHost.Text : string.Empty;
			connection.VNC.Port = port;
			connection.VNC.MsUser = txtUsername.Text;
			connection.VNC.MsPassword = txtPassword.Password;
			connection.VNC.Scaled = chkScaled.Active;
            // Column 1 of each combo holds the enum value; when no row is active, the stored
            // setting keeps its previous value.
            if (cbScreen.GetActiveIter(out TreeIter iter))
            {
                connection.VNC.SelectDisplayMode = (VNCSelectDisplayMode)cbScreen.Model.GetValue(iter, 1);
            }
            // Saved even while the display number control is hidden because another screen mode is
            // chosen.
            connection.VNC.SelectDisplayIndex = sbDisplayNo.ValueAsInt;

			connection.VNC.ViewOnly = chkViewOnly.Active;
			connection.VNC.RequestSharedSession = chkRequestSharedSession.Active;
			connection.VNC.DisableClipboard = chkDisableClipboard.Active;
            if (cbAuthenticationType.GetActiveIter(out iter))
            {
                connection.VNC.AuthentificationType = (VNCAuthentificationType)cbAuthenticationType.Model.GetValue(iter, 1);
            }
            // Neither of the first two radios being active means the third, so for example
            // ShareScreen is stored only when rbShareTheDisplay is on.
            connection.VNC.ARDSessionSelectRequestType = rbAskOtherLoginToShareDisplay.Active ? ARDSessionSelectRequestType.AskOtherPersonLogin : (rbShareTheDisplay.Active ? ARDSessionSelectRequestType.ShareScreen : ARDSessionSelectRequestType.NewVirtualSession);
            if (cbMouseCursor.GetActiveIter(out iter))
            {
                connection.VNC.MouseCursorMode = (VNCCursorMode)cbMouseCursor.Model.GetValue(iter, 1);
            }
            connection.VNC.EmulateThreeButton = chkEmulateThreeButton.Active;
			connection.VNC.SwapMouseButtons = chkSwapMouseButtons.Active;
            if (cbPreferredEncoding.GetActiveIter(out iter))
            {
                connection.VNC.PreferredEncoding = (VNCEncoding)cbPreferredEncoding.Model.GetValue(iter, 1);
            }
            connection.VNC.CustomCompressionLevel = sbCustomCompressionLevel.ValueAsInt;
			connection.VNC.JPEGCompressionLevel = sbJPEGCompressionLevel.ValueAsInt;
            if (cbAlt.GetActiveIter(out iter))
            {
                object type = cbAlt.Model.GetValue(iter, 1);
                connection.VNC.AltKeySymbol = (VNCKeySymbol)type;
            }
            if (cbControl.GetActiveIter(out iter))
            {
                connection.VNC.CtrlKeySymbol = (VNCKeySymbol)cbControl.Model.GetValue(iter, 1);
            }
            if (cbShift.GetActiveIter(out iter))
            {
                connection.VNC.ShiftKeySymbol = (VNCKeySymbol)cbShift.Model.GetValue(iter, 1);
            }
            if (cbWindows.GetActiveIter(out iter))
            {
                connection.VNC.WindowskeySymbol = (VNCKeySymbol)cbWindows.Model.GetValue(iter, 1);
            }

			return true;
		}

		#endregion

		/// <summary>
		/// A null or empty result, for example a cancelled selection, leaves the current host text
		/// as it is.
		/// </summary>
		void BrowseHosts(object sender, EventArgs args)
		{
			var host = UIService.SelectHost();
			if (!string.IsNullOrEmpty(host))
			{
				txtHost.Text = host;
			}	
		}

		/// <summary>
		/// Each combo is filled with localized values, and the row whose value equals the stored
		/// setting is preselected.
		/// </summary>
		void LoadSettings(Connection connection)
		{
			EnumHelper.PopulateLocalized<VNCSelectDisplayMode>(cbScreen, value => value == connection.VNC.SelectDisplayMode);
            // The display number is shown only for ARDDisplay_ID, the same rule
            // OnScreenChoiceChange applies later.
            if (cbScreen.GetActiveIter(out TreeIter iter))
            {
                VNCSelectDisplayMode mode = (VNCSelectDisplayMode)cbScreen.Model.GetValue(iter, 1);
                bool showDisplayNo = mode == VNCSelectDisplayMode.ARDDisplay_ID;
                lblDisplayNo.Visible = showDisplayNo;
                sbDisplayNo.Visible = showDisplayNo;
            }

            // Set even when hidden, so Save writes back the loaded index unchanged.
            sbDisplayNo.Value = connection.VNC.SelectDisplayIndex;

            EnumHelper.PopulateLocalized<VNCCursorMode>(cbMouseCursor, value => value == connection.VNC.MouseCursorMode);
			EnumHelper.PopulateLocalized<VNCEncoding>(cbPreferredEncoding, value => value == connection.VNC.PreferredEncoding);
			EnumHelper.PopulateLocalized<VNCAuthentificationType>(cbAuthenticationType, value => value == connection.VNC.AuthentificationType);
			// The four modifier combos are filled from the fixed list, so a stored symbol outside
			// it leaves no row matching.
			EnumHelper.PopulateLocalizedFromList(cbAlt, availableVNCKeys, value => value == connection.VNC.AltKeySymbol);
			EnumHelper.PopulateLocalizedFromList(cbControl, availableVNCKeys, value => value == connection.VNC.CtrlKeySymbol);
			EnumHelper.PopulateLocalizedFromList(cbShift, availableVNCKeys, value => value == connection.VNC.ShiftKeySymbol);
			EnumHelper.PopulateLocalizedFromList(cbWindows, availableVNCKeys, value => value == connection.VNC.WindowskeySymbol);
            
			txtHost.Text = connection.VNC.Host;
			// The port lives in this field, not in a control; Save writes it back as is. A new entry
			// keeps 0, which stands for the default port: the page starts from that port.
			port = connection.VNC.Port > 0 ? connection.VNC.Port : DEFAULT_PORT;
			// Here the label is always the number: a stored 0 becomes port 5900 and the label
			// "5900", while the handlers below may show translated text for that port.
			btnPort.Label = port.ToString();
			txtUsername.Text = connection.VNC.MsUser;
			txtPassword.Password = connection.VNC.MsPassword;
			chkScaled.Active = connection.VNC.Scaled;
			chkViewOnly.Active = connection.VNC.ViewOnly;
			chkDisableClipboard.Active = connection.VNC.DisableClipboard;
			chkRequestSharedSession.Active = connection.VNC.RequestSharedSession;
			chkEmulateThreeButton.Active = connection.VNC.EmulateThreeButton;
			chkSwapMouseButtons.Active = connection.VNC.SwapMouseButtons;
			sbCustomCompressionLevel.Value = connection.VNC.CustomCompressionLevel;
			sbJPEGCompressionLevel.Value = connection.VNC.JPEGCompressionLevel;
			// At most one of these three comparisons is true, so only the matching radio is
			// switched on.
			rbShareTheDisplay.Active = connection.VNC.ARDSessionSelectRequestType == ARDSessionSelectRequestType.ShareScreen;
			rbConnectToVirtualDisplay.Active = connection.VNC.ARDSessionSelectRequestType == ARDSessionSelectRequestType.NewVirtualSession;
			rbAskOtherLoginToShareDisplay.Active = connection.VNC.ARDSessionSelectRequestType == ARDSessionSelectRequestType.AskOtherPersonLogin;
		}

        #region UI controls event methods
        #pragma warning restore CS0169
        /// <summary>
        /// The current port is passed so that the generator can take it into account; a result of
        /// -1 keeps the current port.
        /// </summary>
        void PortGenerator(object sender, EventArgs args)
		{
			var p = UIService.GeneratePort(new[] {port});
			port = p == -1 ? port : p;
			// The same label rule as in SelectPort: port 5900 gets the translated button text (or its
			// number without one), any other port its number.
			btnPort.Label = port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(btnPort.Name, LocalizationManager.UICulture) ?? DEFAULT_PORT.ToString() : port.ToString();
		}

        /// <summary>
        /// Called when the screen mode changes, so the display number appears only while
        /// ARDDisplay_ID is selected.
        /// </summary>
        void OnScreenChoiceChange(object sender, EventArgs args)
        {
            if (cbScreen.GetActiveIter(out TreeIter iter))
            {
                VNCSelectDisplayMode mode = (VNCSelectDisplayMode)cbScreen.Model.GetValue(iter, 1);
                bool showDisplayNo = mode == VNCSelectDisplayMode.ARDDisplay_ID;
                lblDisplayNo.Visible = showDisplayNo;
                sbDisplayNo.Visible = showDisplayNo;
            }
        }

		/// <summary>
		/// The dialog starts from 5900 as its default and the current port as its value.
		/// </summary>
		void SelectPort(object sender, EventArgs args)
		{
			var frm = new PortSelectionWindow(DEFAULT_PORT, port);
			// The translation is looked up by the button's widget name; when there is none, the
			// text falls back to "5900".
			string label = LocalizationManager.Source.GetTranslationWithNull(btnPort.Name, LocalizationManager.UICulture) ?? DEFAULT_PORT.ToString();
			int response = frm.Run();

			// Apply takes the entered port: 5901 gives the label "5901", while 5900 gives the
			// translated text.
			if (response == (int)ResponseType.Apply)
			{
				port = frm.Port;
				btnPort.Label = port == DEFAULT_PORT ? label : port.ToString();
			}
			else if (response == (int)ResponseType.Accept)
			{
				port = frm.DefaultPort;
				btnPort.Label = label;
			}

			// Reached on every response, so the dialog is closed however it ended.
			frm.Destroy();
		}

		void ShowPasswordGenerator(object sender, EventArgs args)
		{
			// An empty or null result leaves the existing password unchanged.
			var password = UIManager.ShowPasswordGenerator(true);
			txtPassword.Password = !string.IsNullOrEmpty(password) ? password : txtPassword.Password;
		}

		void OnHostChanged(object sender, EventArgs args)
		{
			// Other pages receive each change to the host text as the "Host" option.
			OptionChangeManager.SignalChanges(this, "Host", txtHost.Text);
		}

        #pragma warning restore CS0169
        #endregion UI controls event methods
    }
}
