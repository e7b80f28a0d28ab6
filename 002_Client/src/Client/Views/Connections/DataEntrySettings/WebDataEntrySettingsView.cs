/*
 * Edits the website part of a data entry: the URL, the login or a linked credential entry,
 * browser-extension matching and a regular expression. Loading fills a credential combo with a
 * prompt option plus every credential entry, sorted by full name. Save copies the widgets back
 * into the connection and returns false when either combo has no selection. Buttons open modal
 * windows for equivalent URLs, security questions, one-time-password settings and advanced
 * auto-fill element names; most of these write to the connection on Ok. The OTP recovery codes are
 * kept in a field and only reach the connection on Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows;
using Gtk;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using OTPSettingsWindow = Client.Windows.OTPSettingsWindow;
using Widget = Gtk.Widget;

namespace Client.Views.Connections.DataEntrySettings
{
	[EditorForTypeDescriptor(typeof(DataEntryWebConnectionTypeDescriptor))]
	public class WebDataEntrySettingsView : BaseConnectionSettingsView
	{
		#region Builder widgets

		[Builder.Object] private readonly Button butEquivalentUrl;
		[Builder.Object] private readonly Button butNavigate;
		[Builder.Object] private readonly Button butSecurityQuestions;
		[Builder.Object] private readonly Button butOTP;
		[Builder.Object] private readonly Button butMoreSettings;

		[Builder.Object] private readonly Entry txtWebsite;

		[Builder.Object] private readonly CheckButton chkUseCredentialRepository;
		[Builder.Object] private readonly ComboBox cbCredentialRepository;
		[Builder.Object] private readonly ListStore credentialRepositoryStore;

		[Builder.Object] private readonly Entry txtUsername;
		[Builder.Object] private readonly Entry txtDomain;
		[Builder.Object] private readonly CheckButton chkEnableBrowserExtensionLink;
		[Builder.Object] private readonly ComboBox cbCompareType;
		[Builder.Object] private readonly ListStore compareTypeStore;

		[Builder.Object] private readonly Entry txtRegex;

		[Builder.Object] private readonly SizeGroup sgRegex;

		#endregion

		private readonly PasswordEntry txtPassword;
		/// <summary>
		/// Holds the recovery codes between the OTP window and Save. They are loaded in
		/// LoadSettings, then replaced after passwords are resolved or after an Ok in the OTP
		/// window.
		/// </summary>
		private RecoveryCodeItem[] otpRecoveryCodes;
		/// <summary>
		/// Set once passwords have been resolved for the OTP window, so later openings reuse
		/// otpRecoveryCodes instead of resolving again.
		/// </summary>
		private bool hasResolvedOTPCodes;

		private readonly Connection connection;

		public WebDataEntrySettingsView(Connection connection)
			: this(connection, BuilderHelper.CreateBuilder())
		{	
		}

		/// <summary>
		/// The password widgets are built before LoadSettings because it sets txtPassword.Password.
		/// The strength entry is attached to that same password entry.
		/// </summary>
		private WebDataEntrySettingsView(Connection connection, Builder builder)
			: base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.connection = connection;

			new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
			this.txtPassword = new PasswordEntry(builder.GetRawOwnedObject("txtPassword"),
				builder.GetObject("butPasswordVisibility") as Button)
			{
				TouchConnection = this.connection
			};
			new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"), this.txtPassword);

			LoadSettings();
		}
		
		public override bool Save()
		{
			// Without a Web type info, the credential widgets are reset and three element names
			// are cleared. The reset widget values are then saved below like any others, so the
			// connection gets empty credentials and an enabled extension link.
			if (!connection.DataEntry.ConnectionTypeInfos.Any(typeInfo => typeInfo.DataEntryConnectionType == DataEntryConnectionType.Web))
			{
				this.txtUsername.Text = string.Empty;
				this.txtDomain.Text = string.Empty;
				this.txtPassword.Password = string.Empty;
				this.chkEnableBrowserExtensionLink.Active = true;
				this.chkUseCredentialRepository.Active = false;
				this.connection.DataEntry.WebPasswordHtmlElementName = string.Empty;
				this.connection.DataEntry.WebUsernameHtmlElementName = string.Empty;
				this.connection.DataEntry.WebSubmitHtmlElementName = string.Empty;
			}

			this.connection.DataEntry.Url = this.txtWebsite.Text;
			// Writes the codes held in the field, which may come from the OTP window rather than
			// from loading.
			this.connection.MetaInformation.OTPRecoveryCodes = otpRecoveryCodes;

			TreeIter iter;
			// LoadSettings adds at least the prompt option and selects row 0 when nothing matched,
			// so a row is active right after loading.
			if (!this.cbCredentialRepository.GetActiveIter(out iter))
				return false;

			if (this.chkUseCredentialRepository.Active)
			{
				// Column 1 of the store holds the Connection object, whose ID is stored as a
				// string; the prompt option's ID is Guid.Empty.
				this.connection.DataEntry.CredentialConnectionID =
					((Connection) this.credentialRepositoryStore.GetValue(iter, 1)).ID.ToString();
			}
			else
			{
				this.connection.DataEntry.CredentialConnectionID = null;
				this.connection.DataEntry.WebUserName = null;
				this.connection.DataEntry.WebDomain = null;
				this.connection.DataEntry.WebPassword = null;
			}

			// These are written after either branch, so the nulls set above are replaced by the
			// widget contents.
			this.connection.DataEntry.WebUserName = this.txtUsername.Text;
			this.connection.DataEntry.WebDomain = this.txtDomain.Text;
			this.connection.DataEntry.WebPassword = this.txtPassword.Password;
			this.connection.DataEntry.WebEnableWebBrowserExtension = this.chkEnableBrowserExtensionLink.Active;

			this.connection.DataEntry.WebRegularExpression = this.txtRegex.Text;

			// A missing compare-type selection fails the save after all the other fields have
			// already been written.
			if (!this.cbCompareType.GetActiveIter(out iter))
				return false;

			this.connection.DataEntry.BrowserExtensionLinkerCompareTypeWeb =
				(BrowserExtensionLinkerCompareType) this.compareTypeStore.GetValue(iter, 1);

			return true;
		}

		public override void SetViewOnly()
		{
			// Re-enables navigation and the window buttons after the base call; the windows
			// themselves receive IsViewMode.
			base.SetViewOnly();
			this.butNavigate.Sensitive = true;
			this.butEquivalentUrl.Sensitive = true;
			this.butMoreSettings.Sensitive = true;
			this.butSecurityQuestions.Sensitive = true;
			this.butOTP.Sensitive = true;
		}
		
		private void LoadSettings()
		{
			this.txtWebsite.Text = this.connection.DataEntry.Url;
			// The repository check is on whenever a credential ID is stored.
			this.chkUseCredentialRepository.Active = !string.IsNullOrEmpty(this.connection.DataEntry.CredentialConnectionID);
			this.otpRecoveryCodes = this.connection.MetaInformation.OTPRecoveryCodes;

			var credentials = new List<Connection>();
			// The prompt option is a newly created connection with ID Guid.Empty and a bracketed
			// label, kept in the same store as the real credentials.
			var noneCredentialOption = ConnectionService.CreateConnectionInstance(ConnectionType.RDPConfigured, false);
			noneCredentialOption.ID = Guid.Empty;
			noneCredentialOption.Name = string.Format("--- {0} ---", UIResources.lblPromptOnConnection);
			credentials.Add(noneCredentialOption);
			EngineCurrencyManager.CurrentUIEngine.CredentialsAndCredentialDataEntries.ForEach(credential => credentials.Add(credential));


			// The ordinal comparison orders names by character code, the prompt option included.
			credentials.Sort((a, b) => string.Compare(a.NameFull, b.NameFull, StringComparison.Ordinal));

			foreach (var credential in credentials)
			{
				// Column 0 shows NameFull, and column 1 keeps the Connection for Save.
				var newIter = this.credentialRepositoryStore.AppendValues(credential.NameFull, credential);

				// IDs are matched as strings against CredentialConnectionID; a later match would
				// replace an earlier one.
				if (credential.ID.ToString() == this.connection.DataEntry.CredentialConnectionID)
				{
					this.cbCredentialRepository.SetActiveIter(newIter);
				}
			}

			// When no ID matched, the first row of the sorted list is selected.
			if (this.cbCredentialRepository.Active < 0)
			{
				this.cbCredentialRepository.Active = 0;
			}

			this.txtUsername.Text = this.connection.DataEntry.WebUserName;
			this.txtDomain.Text = this.connection.DataEntry.WebDomain;
			this.txtPassword.Password = this.connection.DataEntry.WebPassword;
			this.chkEnableBrowserExtensionLink.Active = this.connection.DataEntry.WebEnableWebBrowserExtension;
			
			// Selects the compare type equal to the stored one; Save reads it back from column 1
			// of compareTypeStore.
			EnumHelper.PopulateLocalized<BrowserExtensionLinkerCompareType>(this.cbCompareType, value => value == this.connection.DataEntry.BrowserExtensionLinkerCompareTypeWeb);

			this.txtRegex.Text = connection.DataEntry.WebRegularExpression;
		}

		private void OnPasswordGenerator(object sender, EventArgs args)
		{
			var password = UIManager.ShowPasswordGenerator();
			// A null or empty result leaves the current password in place.
			this.txtPassword.Password = !string.IsNullOrEmpty(password) ? password : this.txtPassword.Password;
		}


		private void OnUseCredentialRepositoryChange(object sender, EventArgs args)
		{
			this.cbCredentialRepository.Sensitive = this.chkUseCredentialRepository.Active;
		}

		private void OnVisitWebsite(object sender, EventArgs args)
		{
			WebBrowserService.OpenBrowser(this.txtWebsite.Text);
		}

		private void OnEquivalentUrls(object sender, EventArgs args)
		{
			// The edited list replaces EquivalentUrlItems only on Ok, and the window is destroyed
			// either way.
			var window = new EquivalentUrlsWindow(this.connection.DataEntry.EquivalentUrlItems, IsViewMode);

			if ((ResponseType)window.Run() == ResponseType.Ok)
				this.connection.DataEntry.EquivalentUrlItems = window.EquivalentUrlItems;

			window.Destroy();
		}

		private void OnSecurityQuestions(object sender, EventArgs args)
		{
			// The window receives the connection itself, and its response is not checked here.
			var window = new WebDataEntrySecurityQuestionsWindow(this.connection, IsViewMode);
			window.Run();
			window.Destroy();
		}

		private void OnOTP(object sender, EventArgs args)
		{
			// Seeds the window with every stored OTP setting; all of them are copied back only on
			// Ok.
			var window = new OTPSettingsWindow(false, IsViewMode, this.connection.IsPrivate)
			{
				OTPAccount = this.connection.DataEntry.WebOTPAccount,
				OTPApplication = this.connection.DataEntry.WebOTPApplication,
				OTPKey = this.connection.DataEntry.WebOTPKey,
				OTPTimeStep = this.connection.DataEntry.WebOTPTimeStep,
				OTPCodeSize = this.connection.DataEntry.WebOTPCodeSize,
				OTPHashAlgorithm = this.connection.DataEntry.WebOTPHashAlgorithm,
				OTPCredentialId = this.connection.DataEntry.WebOTPCredentialId,
				OTPPrivateVaultSearchString = this.connection.DataEntry.WebOTPPrivateVaultSearchString,
				AllowSelectCredential = true
			};

			// Retrieve the Recovery Codes
			if (!hasResolvedOTPCodes && connection != null)
			{
				// Resolving passwords first lets MetaInformation supply the codes, which replace
				// those copied in LoadSettings.
				ActionManager.ResolvePasswords(this.connection);
				otpRecoveryCodes = this.connection.MetaInformation.OTPRecoveryCodes;

				hasResolvedOTPCodes = true;	// Only resolve when user first select OTP page
			}
			
			window.OTPRecoveryCodes = otpRecoveryCodes;

			// The finally block destroys the window even if running it or copying values back
			// throws.
			try
			{
				if ((ResponseType) window.Run() == ResponseType.Ok)
				{
					this.connection.DataEntry.WebOTPAccount = window.OTPAccount;
					this.connection.DataEntry.WebOTPApplication = window.OTPApplication;
					this.connection.DataEntry.WebOTPKey = window.OTPKey;
					this.connection.DataEntry.WebOTPTimeStep = window.OTPTimeStep;
					this.connection.DataEntry.WebOTPCodeSize = window.OTPCodeSize;
					this.connection.DataEntry.WebOTPHashAlgorithm = window.OTPHashAlgorithm;
					this.connection.DataEntry.WebOTPCredentialId = window.OTPCredentialId;
					this.connection.DataEntry.WebOTPPrivateVaultSearchString = window.OTPPrivateVaultSearchString;
					// The codes stay in the field until Save writes them to MetaInformation.
					otpRecoveryCodes = window.OTPRecoveryCodes;
				}
			}
			finally
			{
				window.Destroy();
			}
		}

		private void OnMoreSettings(object sender, EventArgs args)
		{
			// The window is seeded with the auto-fill element names and the custom items. All of
			// them are copied back only on Ok, and the window is destroyed either way.
			var window = new WebDataEntryAdvancedSettingsWindow(this.connection.DataEntry.CustomAutoFillHtmlItems, this.connection, IsViewMode)
			{
				WebBrowser = this.connection.DataEntry.WebBrowserApplication,
				FormID = this.connection.DataEntry.WebFormIdHtmlElementName,
				Username = this.connection.DataEntry.WebUsernameHtmlElementName,
				Domain = this.connection.DataEntry.WebDomainHtmlElementName,
				Password = this.connection.DataEntry.WebPasswordHtmlElementName,
				OneTimePassword = this.connection.DataEntry.WebOTPHtmlElementName,
				Submit = this.connection.DataEntry.WebSubmitHtmlElementName
			};

			if ((ResponseType) window.Run() == ResponseType.Ok)
			{
				this.connection.DataEntry.WebBrowserApplication = window.WebBrowser;
				this.connection.DataEntry.WebFormIdHtmlElementName = window.FormID;
				this.connection.DataEntry.WebUsernameHtmlElementName = window.Username;
				this.connection.DataEntry.WebDomainHtmlElementName = window.Domain;
				this.connection.DataEntry.WebPasswordHtmlElementName = window.Password;
				this.connection.DataEntry.WebOTPHtmlElementName = window.OneTimePassword;
				this.connection.DataEntry.WebSubmitHtmlElementName = window.Submit;
				this.connection.DataEntry.CustomAutoFillHtmlItems = window.CustomControlItems;
			}
			
			window.Destroy();
		}

	}
}
