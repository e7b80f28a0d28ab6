/*
 * Describes credential entry types, one descriptor class per kind, deriving from an abstract base.
 * The base supplies defaults that subclasses override: KeyStore category, a generic resolver in
 * LinkedEntry mode, no dynamic browsing, no HTML section, and a one-row, five-column CSV export.
 * The vault-backed descriptors override BrowseDynamicValue with a common path: pick credentials
 * from the user's account settings or from the entry, sign in to the external store, show a
 * selection dialog, and return the chosen item's identifier and display name.
 * SupportCredentialDynamicValue gates browsing on the entry's credential type together with its
 * always-prompt-with-list flag, and CreateResolver pairs each descriptor with its resolver class.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Core;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Newtonsoft.Json;
using Vault = Daldevel.Hub.Clients.Vault;
using System.Collections.Generic;
using Core.Graphics;
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// Common base for credential descriptors; the typed ConnectionType and the TypeID both derive
	/// from the base class's TypeValue and SubType.
	/// </summary>
	public abstract class CredentialResolverConnectionTypeDescriptor : BaseConnectionTypeDescriptor, IConnectionTypeDescriptor
	{
		/// <summary>
		/// This is the only constructor, so every shown subclass passes through it and gets
		/// IsExcludedFromFree and SupportCopyCredentials set to true; the two middle base arguments
		/// are passed as null.
		/// </summary>
		protected CredentialResolverConnectionTypeDescriptor(string name, CredentialResolverConnectionType connectionType, string svgName)
            : base(name, connectionType, null, null, svgName)
		{
			IsExcludedFromFree = true;
			SupportCopyCredentials = true;
		}

		/// <summary>
		/// Stays KeyStore unless overridden; the API key descriptor keeps it, while every
		/// vault-backed descriptor below reports Dynamic.
		/// </summary>
		public virtual CredentialCategory Category => CredentialCategory.KeyStore;

		/// <summary>
		/// Typed view over the shared TypeValue, so the base class and this property always read
		/// and write the same stored value.
		/// </summary>
		public CredentialResolverConnectionType ConnectionType
		{
			get { return (CredentialResolverConnectionType)TypeValue; }
			protected set { TypeValue = value; }
		}

		public virtual string HelpDescription
		{
			// Built from Name, so a descriptor named "Keeper" yields "This entry is used to define
			// and configure a 'Keeper' credential entry."
			get { return "This entry is used to define and configure a '" + Name + "' credential entry."; }
		}

		public override ImagePaletteType ImagePaletteType => ImagePaletteType.Light;

		public override string NameID
		{
			// Uses the runtime type, so the suffix is removed from the subclass name:
			// KeeperCredentialResolverConnectionTypeDescriptor becomes "Keeper", and
			// DaldevelHubCredentialResolverConnectionTypeDescriptor becomes "DaldevelHub".
			get { return GetType().Name.Replace("CredentialResolverConnectionTypeDescriptor", string.Empty); }
		}

		/// <summary>
		/// Determines if when copying credential to a RDM session, the copy option allows more advanced property, such as domain and username.
		/// </summary>
		public bool SupportCopyCredentials { get; protected set; }

		/// <summary>
		/// Computed on every read from ConnectionType and SubType, so it changes whenever either
		/// value changes.
		/// </summary>
		public override string TypeID => CredentialTypeManager.GetTypeID(ConnectionType, SubType);

		/// <summary>
		/// A null value maps to Undefined. Any other value is cast directly, so an object of an
		/// unrelated type, such as a string, throws InvalidCastException.
		/// </summary>
		public static CredentialResolverConnectionType ToCredentialResolverConnectionType(object connectionTypeValue)
		{
			if (connectionTypeValue == null)
			{
				return CredentialResolverConnectionType.Undefined;
			}
			return (CredentialResolverConnectionType)connectionTypeValue;
		}

		/// <summary>
		/// The default reports no selection. It is overridden by the descriptors whose
		/// SupportCredentialDynamicValue can return true.
		/// </summary>
		public virtual CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
			return new CredentialDynamicParameterBrowseResult(false);
		}

		/// <summary>
		/// The fallback resolver uses LinkedEntry mode. Each concrete descriptor below returns its
		/// own resolver type instead.
		/// </summary>
		public virtual CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
			return new CredentialResolver(credentialsConnection, CredentialResolveMode.LinkedEntry);
		}

		/// <summary>
		/// Null means the base contributes no HTML rows for the entry.
		/// </summary>
		public virtual string ExportToHtml(Connection connection, HtmlExportParameters parameters)
		{
			return null;
		}

		public virtual string[] GetCsvColumns(Connection connection)
		{
            // The order here must match the values built in GetCsvValues, since rows are written
            // column by column against these headers.
            List<string> columns = new List<string>(new[] { "Host", "Port", "CredentialUserName", "CredentialDomain", "CredentialPassword" });
			return columns.ToArray();
		}


		/// <summary>
		/// A credential entry always exports a single CSV row, so GetCsvValues ignores rowIndex.
		/// </summary>
		public override int GetCsvRowCount(Connection connection)
		{
            return 1;
		}

        public virtual string[] GetCsvValues(Connection connection, bool allowPassword, int rowIndex)
		{
			// Credential entries have no host or port, so these two columns are always empty
			// strings.
			string host = string.Empty;
			string port = string.Empty;
			string username = connection.Credentials.UserName;
			string domain = connection.Credentials.Domain;


			// The password stays an empty string unless allowPassword is set, so the row always
			// has five values to line up with the five headers.
			string password = string.Empty;
			if (allowPassword)
			{
				password = connection.Credentials.Password;
			}

            List<string> values = new List<string>(new[] { host, port, username, domain, password });
			return values.ToArray();
		}

		/// <summary>
		/// The object overload first normalizes through ToCredentialResolverConnectionType, so a
		/// null type compares as Undefined, then delegates to the typed overload.
		/// </summary>
		public override bool IsOfType(object connectionType, string connectionSubType)
		{
			return IsOfType(ToCredentialResolverConnectionType(connectionType), connectionSubType);
		}

		public bool IsOfType(CredentialResolverConnectionType connectionType, string connectionSubType)
		{
			// Both subtypes go through NullToEmpty and ToUpper before they are compared, so "abc"
			// and "ABC" match. The type must still be exactly equal.
			return ConnectionType == connectionType && SubType.NullToEmpty().ToUpper() == connectionSubType.NullToEmpty().ToUpper();
		}

		/// <summary>
		/// False by default, so browsing is offered only where a subclass enables it.
		/// </summary>
		public virtual bool SupportCredentialDynamicValue(Connection connection)
		{
			return false;
		}
	}

	/// <summary>
	/// Describes the API key entry: KeyStore category, a resolver that reads APIID and APIKey, and
	/// a single extra clipboard action at index 0.
	/// </summary>
	public class ApiKeyCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
	{
		public ApiKeyCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_ApiKey, CredentialResolverConnectionType.ApiKey,
		                                                                 SvgNames.ApiKey)
		{
		}

		public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
		{
			return new CredentialApiKeyResolver(credentialsConnection);
		}

		/// <summary>
		/// Only index 0 exists. The key is copied first, then the copy is recorded through
		/// TouchCopyCustomData, and finally a tray tooltip confirms it using the API key label.
		/// </summary>
		public override void ExecuteCustomClipboard(Connection connection, int index)
		{
			if (index != 0)
				return;

			ClipboardService.Copy(connection.Credentials.APIKey);
			DataEntryConnectionTypeService.TouchCopyCustomData(connection, UIResources.lblApiKey);
			TrayNotifierService.ShowStatusToolTip(MsgResources.ClipboardNotification, string.Format(MsgResources.CustomDataCopiedInTheClipboard, UIResources.lblApiKey),
			                                      ImageResources.GetSvgLargeImage(SvgNames.CopyApiKey, ImagePaletteType.Color));
		}

		public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
		{
			var builder = new System.Text.StringBuilder();
			// The API ID is written as a plain row, the key through WriteRowPassword, which
			// receives the export parameters, and the URL as a link row.
			HtmlExportService.WriteRow("APIID", UIResources.lblApiID, connection.Credentials.APIID, builder, true);
			HtmlExportService.WriteRowPassword("APIKey", UIResources.lblApiKey, connection.Credentials.APIKey, parameters, builder, true);
			HtmlExportService.WriteRowHref("APIUrl", UIResources.lblUrl, connection.Credentials.APIUrl, builder, string.Empty, ImagePaletteType.Color);

			return builder.ToString();
		}

		public override string GetCustomClipboardSvgName(Connection connection, int index)
		{
			// Non-zero indexes return null, matching ExecuteCustomClipboard, which ignores them.
			return index != 0 ? null : SvgNames.CopyApiKey;
		}

		public override string GetCustomClipboardText(Connection connection, int index)
		{
			return index != 0 ? null : UIResources.mnuClipboardApiKey;
		}
	}

	/// <summary>
	/// Describes the Azure Key Vault entry, whose secret is chosen through a vault listing dialog.
	/// </summary>
	public class AzureKeyVaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
	{
		public AzureKeyVaultCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_AzureKeyVault, CredentialResolverConnectionType.AzureKeyVault,
		                                                                        SvgNames.AzureKeyVault)
		{
		}

		public override CredentialCategory Category => CredentialCategory.Dynamic;

		public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
		{
			// Serializes the entry, substitutes variables in the serialized text, then
			// deserializes it. From here on the local refers to that substituted copy.
			credentials = SerializationManager.LoadObjectFromString<Connection>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(credentials), credentials, 0, true), true);

			string clientId;
			string secret;
			
			// The URL is read before the branch, so the account-settings path combines the entry's
			// vault URL with the user's client ID and secret.
			var url = credentials.Credentials.AzureKeyVaultURL;

			if (credentials.Credentials.AzureKeyVaultUseMyAccountSettings)
			{
				// If either the client ID or the secret is missing, the settings dialog opens;
				// declining it ends the browse. The values are read only after the dialog, so any
				// edits made there take effect.
				if (string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultClientID)
				    || string.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultClientSecret))
				{
					if (!UIService.ShowAzureKeyVaultMyAccountSettings())
						return new CredentialDynamicParameterBrowseResult(false);
				}

				clientId = DataSourceService.UserSettings.AzureKeyVaultClientID;
				secret = DataSourceService.UserSettings.AzureKeyVaultClientSecret;
			}
			else
			{
				clientId = credentials.Credentials.AzureKeyVaultClientID;
				secret = credentials.Credentials.AzureKeyVaultClientSecret;
				url = credentials.Credentials.AzureKeyVaultURL;
			}

			var result = UIService.ShowSelectAzureKeyVaultEntry(url, clientId, secret);
			
			if (result.Canceled || result.SelectedItem == null)
				return new CredentialDynamicParameterBrowseResult(false);
			
			// Blocks the calling thread until the asynchronous secret fetch finishes. Item2
			// carries an error message, and Item1 carries the secret bundle.
			var genericResult = Task.Run(async () => await AzureKeyVaultManager.RetrieveSecret(result.SelectedItem.Id, result.Client)).Result;
			var message = genericResult.Item2;
			
			if (!string.IsNullOrEmpty(message))
			{
				LogManager.LogError(message);
				UIService.ShowErrorMessage(message);
				// On this path the method returns null rather than an unsuccessful result object,
				// after logging the message and showing it to the user.
				return null;
			}

			var secretBundle = genericResult.Item1;
			
			// The secret's base identifier becomes the dynamic value, and its name becomes the
			// description.
			return new CredentialDynamicParameterBrowseResult(true, secretBundle.SecretIdentifier.BaseIdentifier, secretBundle.SecretIdentifier.Name);
		}

		public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
		{
			return new CredentialAzureKeyVaultResolver(credentialsConnection);
		}

		public override bool SupportCredentialDynamicValue(Connection connection)
		{
			// Both conditions must hold: the entry is an Azure Key Vault credential, and it is set
			// to always prompt with the list. The other descriptors follow the same pattern.
			return connection.Credentials.CredentialType == CredentialResolverConnectionType.AzureKeyVault && connection.Credentials.AzureKeyVaultAlwaysPromptWithList;
		}
	}

	/// <summary>
	/// Describes the Bitwarden entry: it signs in with an email and password, then lists the
	/// accounts to pick from.
	/// </summary>
	public class BitwardenCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
	{
		public BitwardenCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_Bitwarden, CredentialResolverConnectionType.Bitwarden,
		                                                                    SvgNames.Bitwarden)
		{
		}

		public override CredentialCategory Category => CredentialCategory.Dynamic;

		public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
		{
			// The same variable substitution through serialization as in the Azure descriptor, so
			// later reads see the expanded values.
			credentials = SerializationManager.LoadObjectFromString<Connection>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(credentials), credentials, 0, true), true);

			string email;
			string password;

			// Account settings apply only when the entry asks for them and the policy does not
			// disable them; otherwise the entry's own email and password are used.
			if (credentials.Credentials.BitwardenUseMyAccountSettings && !PolicyManager.Policy.DisableMyAccountSettings)
			{
				// Only a missing username opens the settings dialog. Cancelling it throws
				// UserCancelConnectionException, whereas the Azure and Kaspersky paths return an
				// unsuccessful result in that case.
				if (string.IsNullOrEmpty(DataSourceService.UserSettings.BitwardenUsername) && (!UIService.ShowBitwardenMyAccountSettings()))
				{
					throw new UserCancelConnectionException();
				}

				email = DataSourceService.UserSettings.BitwardenUsername;
				password = DataSourceService.UserSettings.BitwardenPassword;
			}
			else
			{
				email = credentials.Credentials.BitwardenEmail;
				password = credentials.Credentials.BitwardenPassword;

				if (credentials.Credentials.BitwardenAlwaysPromptForPassword)
				{
					// The prompted password replaces the stored one, and an empty or null answer
					// ends the browse.
					password = UIService.ShowLoginPassword(UIResources.gbBitwardenPassword, ImageResources.CredentialBitwardenLarge);

					if (string.IsNullOrEmpty(password))
					{
						return new CredentialDynamicParameterBrowseResult(false, null, null);
					}
				}
			}

			// Initialize must succeed before ShowSelectBitwardenEntry can list accounts. On
			// failure the user sees the generic cannot-retrieve message.
			if (!BitwardenManager.Initialize(email, password, credentials.Credentials.BitwardenCustomUrl))
			{
				UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_Bitwarden));
				return new CredentialDynamicParameterBrowseResult(false);
			}

			var result = UIService.ShowSelectBitwardenEntry();

			if (result.Canceled || result.SelectedAccount == null)
				return new CredentialDynamicParameterBrowseResult(false);
			
			var account = result.SelectedAccount;
			
			// The account's Id becomes the dynamic value, and its Name becomes the description.
			return new CredentialDynamicParameterBrowseResult(true, account.Id, account.Name);
		}

		public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
		{
			return new CredentialBitwardenResolver(credentialsConnection);
		}

		public override bool SupportCredentialDynamicValue(Connection connection)
		{
			return connection.Credentials.CredentialType == CredentialResolverConnectionType.Bitwarden && connection.Credentials.BitwardenAlwaysPromptWithList;
		}
	}

	/// <summary>
	/// Describes the Hub entry, which logs in through web authentication before it reads a vault.
	/// </summary>
	public class DaldevelHubCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
	{
		public DaldevelHubCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_Hub, CredentialResolverConnectionType.DaldevelHub,
			SvgNames.Hub)
		{
		}

		public override CredentialCategory Category => CredentialCategory.Dynamic;
		
		public override string[] Keywords
		{
			get
			{
				return new string[]
				{
					"hub"
				};
			}
		}

		public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, 
			Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
		{
			// This descriptor performs no variable substitution and reads the passed entry's
			// credentials directly.
			var cc = credentials.Credentials;
			string username;

			if (cc.DaldevelHubUseMyAccountSettings && !PolicyManager.Policy.DisableMyAccountSettings)
			{
				// A cancelled settings dialog throws before the try block, so the exception
				// reaches the caller instead of the catch below.
				if (string.IsNullOrEmpty(DataSourceService.UserSettings.HubUsername) && (!UIService.ShowHubCredentialsMyAccountSettings()))
					throw new UserCancelConnectionException();

				username = DataSourceService.UserSettings.HubUsername;
			}
			else
			{
				username = cc.DaldevelHubUsername;
			}

			try
			{
				var webConnection = new HubCredentialWebAuthentication(cc.DaldevelHubServer, username);

				// Login must run before IsLogged is checked and before the vault lookup. A failed
				// login returns without showing any message.
				webConnection.Login();

				if (!webConnection.IsLogged)
					return new CredentialDynamicParameterBrowseResult(false);

				// The stored vault ID is converted to a Guid to locate the vault on the chosen
				// server for this user.
				Vault vault = DaldevelHubCredentialManager.GetVault(cc.DaldevelHubServer, username, cc.DaldevelHubVaultID.ToGuid());

				if (vault is null)
				{
					UIManager.ShowErrorMessage(MsgResources.UnableToFindRepositoryPleaseVerifyYourSettings);
					return new CredentialDynamicParameterBrowseResult(false);
				}

				var selectedEntryResult = UIService.ShowSelectDaldevelHubEntry(cc.DaldevelHubServer, username, vault);

				if (selectedEntryResult.Canceled || selectedEntryResult.SelectedEntry == null)
					return new CredentialDynamicParameterBrowseResult(false);

				var selectedEntry = selectedEntryResult.SelectedEntry;
				// The interpolations turn the entry's name and ID into strings for the result.
				var name = $"{selectedEntry.Name}";
				var dynamicValue = $"{selectedEntry.ID}";

				return new CredentialDynamicParameterBrowseResult(true, dynamicValue, name);
			}
			catch (Exception e)
			{
				// Any failure during login, vault lookup or selection is logged at debug level
				// only and yields an unsuccessful result, with nothing shown to the user.
				LogManager.LogDebug(e);
				return new CredentialDynamicParameterBrowseResult(false);
			}
		}

		public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
		{
			return new CredentialDaldevelHubResolver(credentialsConnection);
		}

		public override bool SupportCredentialDynamicValue(Connection connection)
		{
			return connection.Credentials.CredentialType == CredentialResolverConnectionType.DaldevelHub && connection.Credentials.DaldevelHubAlwaysPromptWithList;
		}
	}

	/// <summary>
	/// Describes the DPS entry, which browses a server repository through a newly built data
	/// source.
	/// </summary>
	public class DPSCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
	{
		public DPSCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_DPS, CredentialResolverConnectionType.DPS,
		                                                              SvgNames.DPS)
		{
		}

		public override CredentialCategory Category => CredentialCategory.Dynamic;

		public override string[] Keywords
		{
			get
			{
				return new string[]
				{
					"dps",
					"dvls",
					"rdms"
				};
			}
		}

		public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection,
			Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
		{
			CredentialsConnection cc = credentials.Credentials;
			// A fresh data source is configured from the entry's server, authentication flags and
			// repository ID. Offline display is turned off for it.
			IRDMSConnectionDataSource dataSource = new RDMSConnectionDataSource();
			dataSource.Server = cc.DPSServer;
			dataSource.UseAzureADAuthentication = cc.DPSUseAzureADAuthentication;
			dataSource.UseWindowsAuthentication = cc.DPSUseWindowsAuthentication;
			dataSource.RepositoryID = cc.DPSRepositoryID;
			dataSource.CanShowOffline = false;

			string username, password;

			if (cc.DPSUseMyAccountSettings)
			{
				// A missing username or password opens the settings dialog, and cancelling it
				// throws UserCancelConnectionException outside the try block.
				if (string.IsNullOrEmpty(DataSourceService.UserSettings.DPSUsername) || string.IsNullOrEmpty(DataSourceService.UserSettings.DPSPassword))
				{
					if (!UIService.ShowDPSMyAccountSettings())
					{
						throw new UserCancelConnectionException();
					}
				}

				username = DataSourceService.UserSettings.DPSUsername;
				password = DataSourceService.UserSettings.DPSPassword;
			}
			else
			{
				username = cc.DPSUsername;
				password = cc.DPSPassword;
			}

			dataSource.UserName = username;
			dataSource.Password = password;

			try
			{
				// The parse result is not checked, so an empty or malformed repository ID leaves
				// repositoryId as Guid.Empty.
				Guid.TryParse(cc.DPSRepositoryID, out Guid repositoryId);

				// A null entry means nothing was chosen.
				EntrySummary entry = UIService.SelectDpsEntry(dataSource, repositoryId);
				
				if (entry is null)
					return new CredentialDynamicParameterBrowseResult(false);

				dataSource.GetCredentialEntryDetails(entry.Id);
				
				var name = $"{entry.Name}";
				var dynamicValue = $"{entry.Id}";
				return new CredentialDynamicParameterBrowseResult(true, dynamicValue, name);
			}
			catch (Exception e)
			{
				// A cancellation recognized by ErrorService.IsException ends quietly. Any other
				// error is logged and shown with its message, separated from the heading by a
				// blank line.
				if (ErrorService.IsException<UserCancelConnectionException>(e))
					return new CredentialDynamicParameterBrowseResult(false, null, null);
				
				LogManager.LogDebug(e);
				UIService.ShowErrorMessage(MsgResources.UnableToConnectToDaldevelPasswordServer + "\r\n\r\n" + e.Message);
				return new CredentialDynamicParameterBrowseResult(false, null, null);
			}
		}

		public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
		{
			return new CredentialDPSResolver(credentialsConnection);
		}

		public override bool SupportCredentialDynamicValue(Connection connection)
		{
			return connection.Credentials.CredentialType == CredentialResolverConnectionType.DPS && connection.Credentials.DPSAlwaysPromptWithList;
		}
	}

	/// <summary>
	/// Describes the Kaspersky Password Manager entry, which needs an email, a password and a
	/// master password.
	/// </summary>
	public class KasperskyCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
	{
		public KasperskyCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_KasperskyPasswordManager, CredentialResolverConnectionType.KasperskyPasswordManager, 
		                                                                    SvgNames.Kaspersky)
		{
		}

		public override CredentialCategory Category => CredentialCategory.Dynamic;

		public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
		{
			// The same serialize-substitute-deserialize step as the other vault descriptors.
			credentials = SerializationManager.LoadObjectFromString<Connection>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(credentials), credentials, 0, true), true);

			string email;
			string password;
			string masterPassword;

			if (credentials.Credentials.KasperskyUseMyAccountSettings && !PolicyManager.Policy.DisableMyAccountSettings)
			{
				// Only a missing email opens the settings dialog, and cancelling it returns an
				// unsuccessful result instead of throwing.
				if (string.IsNullOrEmpty(DataSourceService.UserSettings.KasperskyEmail) && (!UIService.ShowKasperskyMyAccountSettings()))
				{
					return new CredentialDynamicParameterBrowseResult(false);
				}

				email = DataSourceService.UserSettings.KasperskyEmail;
				password = DataSourceService.UserSettings.KasperskyPassword;
				masterPassword = DataSourceService.UserSettings.KasperskyMasterPassword;
			}
			else
			{
				email = credentials.Credentials.KasperskyEmail;
				password = credentials.Credentials.KasperskyPassword;
				masterPassword = credentials.Credentials.KasperskyMasterPassword;

				// Each prompt replaces the stored value, and an empty answer to either prompt ends
				// the browse. The password is asked before the master password.
				if (credentials.Credentials.KasperskyAlwaysPromptForPassword)
				{
					password = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_KasperskyPasswordManager, ImageResources.CredentialKasperskyLarge);

					if (string.IsNullOrEmpty(password))
					{
						return new CredentialDynamicParameterBrowseResult(false, null, null);
					}
				}

				if (credentials.Credentials.KasperskyAlwaysPromptForMasterPassword)
				{
					masterPassword = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_KasperskyPasswordManager, ImageResources.CredentialKasperskyLarge, UIResources.lblMasterPassword);

					if (string.IsNullOrEmpty(masterPassword))
					{
						return new CredentialDynamicParameterBrowseResult(false, null, null);
					}
				}
			}

			// All three values must initialize the manager before the selection dialog can list
			// accounts.
			if (!KasperskyManager.Initialize(email, password, masterPassword))
			{
				UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_KasperskyPasswordManager));
				return new CredentialDynamicParameterBrowseResult(false);
			}

			var secretResult = UIService.ShowSelectKasperskyPasswordManagerEntry();

			if (secretResult.Canceled || secretResult.SelectedAccount == null)
				return new CredentialDynamicParameterBrowseResult(false);

			var result = secretResult.SelectedAccount;
			var credential = secretResult.SelectedCredentials;

			// The credential's name is used when it is present, otherwise its username. For
			// example, folder "Work", account "Mail" and username "bob" give "Work\Mail\bob".
			var name = result.Name + "\\" + (!string.IsNullOrEmpty(credential.Name) ? credential.Name : credential.Username);
			
			if (!string.IsNullOrEmpty(result.Folder))
				name = result.Folder + "\\" + name;
			
			// The dynamic value joins both identifiers with a pipe: account "A" and credential "C"
			// give "A|C".
			return new CredentialDynamicParameterBrowseResult(true, $"{result.Id}|{credential.Id}", name);
		}

		public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
		{
			return new CredentialKasperskyResolver(credentialsConnection);
		}

		public override bool SupportCredentialDynamicValue(Connection connection)
		{
			return connection.Credentials.CredentialType == CredentialResolverConnectionType.KasperskyPasswordManager && connection.Credentials.KasperskyAlwaysPromptWithList;
		}
	}

	/// <summary>
	/// Describes the Keeper entry, which loads the vault and its records before showing a picker.
	/// </summary>
	public class KeeperCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
	{
		public KeeperCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_KeeperEnterprise, CredentialResolverConnectionType.KeeperEnterprise, 
		                                                                 SvgNames.Keeper)
		{
		}

		public override CredentialCategory Category => CredentialCategory.Dynamic;

		public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
		{
			credentials = SerializationManager.LoadObjectFromString<Connection>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(credentials), credentials, 0, true), true);

			string username;
			string password;
			
			// Unlike the Bitwarden, Hub and Kaspersky paths, no policy check limits the use of
			// account settings here.
			if (credentials.Credentials.KeeperUseMyAccountSettings)
			{
				// A missing username with a cancelled settings dialog returns an unsuccessful
				// result.
				if (string.IsNullOrEmpty(DataSourceService.UserSettings.KeeperUsername) && (!UIService.ShowKeeperMyAccountSettings()))
				{
					return new CredentialDynamicParameterBrowseResult(false);
				}

				username = DataSourceService.UserSettings.KeeperUsername;
				password = DataSourceService.UserSettings.KeeperPassword;
			}
			else
			{
				username = credentials.Credentials.KeeperUsername;
				password = credentials.Credentials.KeeperPassword;

				if (credentials.Credentials.KeeperAlwaysPromptForPassword)
				{
					// The prompted password overrides the stored one, and an empty answer ends the
					// browse.
					password = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_KeeperEnterprise);

					if (string.IsNullOrEmpty(password))
					{
						return new CredentialDynamicParameterBrowseResult(false);
					}
				}
			}

			KeeperSecurity.Vault.VaultOnline vault;
			KeeperRecord[] keeperRecords;
			
			// Any exception from GetAccounts is swallowed and becomes an unsuccessful result with
			// no message. A null vault or null record list is handled the same way below.
			try
			{
				(vault, keeperRecords) = KeeperManager.GetAccounts(username, password);
			}
			catch (Exception)
			{
				return new CredentialDynamicParameterBrowseResult(false);
			}

			if (vault is null || keeperRecords is null)
			{
				return new CredentialDynamicParameterBrowseResult(false);
			}
			
			// The dialog receives the loaded vault and records along with the username and
			// password used to open them.
			var selectedEntryResult = UIService.ShowSelectKeeperEntry(vault, keeperRecords, username, password);

			if (selectedEntryResult.Canceled || selectedEntryResult.SelectedEntry == null)
				return new CredentialDynamicParameterBrowseResult(false);

			// The record's Uid becomes the dynamic value, and its Title becomes the description.
			return new CredentialDynamicParameterBrowseResult(true, selectedEntryResult.SelectedEntry.Uid, selectedEntryResult.SelectedEntry.Title);
		}

		public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
		{
			return new CredentialKeeperResolver(credentialsConnection);
		}

		public override bool SupportCredentialDynamicValue(Connection connection)
		{
			return connection.Credentials.CredentialType == CredentialResolverConnectionType.KeeperEnterprise && connection.Credentials.KeeperAlwaysPromptWithList;
		}
	}
}
