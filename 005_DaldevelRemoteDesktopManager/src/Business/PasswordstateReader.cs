/*
 * Fetches password lists, password entries and API key type information from a Passwordstate web
 * server as XML and turns them into objects. Each public query picks a URL template by the
 * connection's API mode (API or WinAPI) and by whether the API key travels in a header or in the
 * query string, then hands it to GetObject. GetObject fills in the template, attaches the key and
 * any Windows credentials, sends the request and deserializes the reply. It does not rethrow: on
 * failure it stores the exception in LastError and returns a blank object or zero-length array, so
 * callers see empty results rather than errors.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class PasswordstateReader : IDisposable
	{
		public const string NAME_FORMAT = "{0} ({1})";

		/// <summary>
		/// GetObject fills these with string.Format: {0} is the API key (an empty string in header
		/// mode), {1} is "xml", {2} the password list ID and {3} the password ID; a template may
		/// skip placeholders. PASSWORDSTATE_PASSWORDS with key K and list 12 becomes
		/// "api/remotedesktopmanager/12?apikey=K&amp;format=xml".
		/// </summary>
		private const string PASSWORDSTATE_APIKEYTYPE = @"api/remotedesktopmanager/?apikey={0}&ReturnKeyType&format={1}";
		private const string PASSWORDSTATE_APIKEYTYPE_NOAPIKEY = @"api/remotedesktopmanager/?ReturnKeyType&format={1}";
		private const string PASSWORDSTATE_PASSWORD = @"api/passwords/{3}?apikey={0}&format={1}";
		private const string PASSWORDSTATE_PASSWORD_NOAPIKEY = @"api/passwords/{3}?format={1}";
		private const string PASSWORDSTATE_PASSWORD_WINAPI = @"winapi/passwords/{3}?format={1}";
		private const string PASSWORDSTATE_PASSWORDLISTS = @"api/remotedesktopmanager/?apikey={0}&format={1}";
		private const string PASSWORDSTATE_PASSWORDLISTS_NOAPIKEY = @"api/remotedesktopmanager/?format={1}";
		private const string PASSWORDSTATE_PASSWORDLISTS_WINAPI = @"winapi/remotedesktopmanager/?format={1}";
		private const string PASSWORDSTATE_PASSWORDS = @"api/remotedesktopmanager/{2}?apikey={0}&format={1}";
		private const string PASSWORDSTATE_PASSWORDS_NOAPIKEY = @"api/remotedesktopmanager/{2}?format={1}";
		private const string PASSWORDSTATE_PASSWORDS_WINAPI = @"winapi/remotedesktopmanager/{2}?format={1}";

		private readonly CredentialsConnection credentialConnection;

		public PasswordstateReader(CredentialsConnection credential)
		{
			this.credentialConnection = credential;
		}

		public Exception LastError { get; private set; }

		/// <summary>
		/// True only when the stored password ID is exactly -1; any other value, including 0, gives
		/// false.
		/// </summary>
		public bool PromptForPassword => credentialConnection.PasswordstatePasswordID == -1;

		public bool PromptForPasswordList => credentialConnection.PasswordstatePasswordListID == -1;

		public void Dispose()
		{
		}

		/// <summary>
		/// Requests the password addressed by PasswordstatePasswordID (placeholder {3}) and returns
		/// the first element; an empty reply gives null through FirstOrDefault, and any exception
		/// here is swallowed into a null return.
		/// </summary>
		public Password GetPassword()
		{
			try
			{
				if (credentialConnection.PasswordstateAPIMode == PasswordStateApiMode.API)
				{
					if (credentialConnection.PasswordStateSendAPIKeyThroughHeader)
					{
						return (GetObject(typeof(Password[]), PASSWORDSTATE_PASSWORD_NOAPIKEY) as Password[]).FirstOrDefault();
					}
					return (GetObject(typeof(Password[]), PASSWORDSTATE_PASSWORD) as Password[]).FirstOrDefault();
				}
				return (GetObject(typeof(Password[]), PASSWORDSTATE_PASSWORD_WINAPI) as Password[]).FirstOrDefault();
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Downloads every password of the connection's list and filters locally; returns null when
		/// the ID is absent or the request failed, since GetObject then yields an empty array.
		/// </summary>
		public RDMPassword GetPassword(int passwordID)
		{
			return GetPasswords().FirstOrDefault(pl => pl.PasswordID == passwordID);
		}

		/// <summary>
		/// Same local filtering over all lists; null when nothing matches or the request failed.
		/// </summary>
		public RDMPasswordList GetPasswordList(int passwordListID)
		{
			return GetPasswordLists().FirstOrDefault(pl => pl.PasswordListID == passwordListID);
		}

		public RDMPasswordList[] GetPasswordLists()
		{
			if (credentialConnection.PasswordstateAPIMode == PasswordStateApiMode.API)
			{
				if (credentialConnection.PasswordStateSendAPIKeyThroughHeader)
				{
					return GetObject(typeof(RDMPasswordList[]), PASSWORDSTATE_PASSWORDLISTS_NOAPIKEY) as RDMPasswordList[];
				}
				return GetObject(typeof(RDMPasswordList[]), PASSWORDSTATE_PASSWORDLISTS) as RDMPasswordList[];
			}
			return GetObject(typeof(RDMPasswordList[]), PASSWORDSTATE_PASSWORDLISTS_WINAPI) as RDMPasswordList[];
		}

		public RDMPassword[] GetPasswords()
		{
			if (credentialConnection.PasswordstateAPIMode == PasswordStateApiMode.API)
			{
				if (credentialConnection.PasswordStateSendAPIKeyThroughHeader)
				{
					return GetObject(typeof(RDMPassword[]), PASSWORDSTATE_PASSWORDS_NOAPIKEY) as RDMPassword[];
				}
				return GetObject(typeof(RDMPassword[]), PASSWORDSTATE_PASSWORDS) as RDMPassword[];
			}
			return GetObject(typeof(RDMPassword[]), PASSWORDSTATE_PASSWORDS_WINAPI) as RDMPassword[];
		}

		public RDMAPIKeyType GetRDMAPIKeyType()
		{
			if (credentialConnection.PasswordStateSendAPIKeyThroughHeader)
			{
				return GetObject(typeof(RDMAPIKeyType), PASSWORDSTATE_APIKEYTYPE_NOAPIKEY) as RDMAPIKeyType;
			}
			return GetObject(typeof(RDMAPIKeyType), PASSWORDSTATE_APIKEYTYPE) as RDMAPIKeyType;
		}

		public string GetUserName(string passwordId)
		{
			return null;
		}

		/// <summary>
		/// Reports only the system-settings flag; a failed request gives a new RDMAPIKeyType whose
		/// APIKeyType is null, so the result is false.
		/// </summary>
		public bool IsSystemApiKey()
		{
			RDMAPIKeyType keyType;

			if (credentialConnection.PasswordStateSendAPIKeyThroughHeader)
			{
				keyType = GetObject(typeof(RDMAPIKeyType), PASSWORDSTATE_APIKEYTYPE_NOAPIKEY) as RDMAPIKeyType;
			}
			else
			{
				keyType = GetObject(typeof(RDMAPIKeyType), PASSWORDSTATE_APIKEYTYPE) as RDMAPIKeyType;
			}

			return keyType.IsSystemApiKey;
		}

		/// <summary>
		/// An error message appears only for the exact "Invalid Key" answer; a failed request
		/// yields a blank RDMAPIKeyType with all three flags false, so this returns false silently
		/// and the cause sits in LastError.
		/// </summary>
		public bool Validate()
		{
			RDMAPIKeyType keyType;

			if (credentialConnection.PasswordStateSendAPIKeyThroughHeader)
			{
				keyType = GetObject(typeof(RDMAPIKeyType), PASSWORDSTATE_APIKEYTYPE_NOAPIKEY) as RDMAPIKeyType;
			}
			else
			{
				keyType = GetObject(typeof(RDMAPIKeyType), PASSWORDSTATE_APIKEYTYPE) as RDMAPIKeyType;
			}

			if (keyType.IsInvalidKey)
			{
				UIService.ShowErrorMessage(MsgResources.PasswordstateApiKeyIsInvalid, false);
				return false;
			}
			return keyType.IsPasswordListKey || keyType.IsSystemApiKey;
		}

		private object GetObject(Type type, string path)
		{
			// Cleared first so LastError describes only the current call.
			this.LastError = null;
			// Scheme and host come from PasswordstateWebUrl; the port is always replaced by the
			// connection's port setting.
			var uriBuilder = new UriBuilder(credentialConnection.PasswordstateWebUrl);
			uriBuilder.Port = credentialConnection.PasswordstatePort;
			path = string.Format(path, credentialConnection.PasswordStateSendAPIKeyThroughHeader ? string.Empty : credentialConnection.PasswordstateAPIKey, "xml", credentialConnection.PasswordstatePasswordListID, credentialConnection.PasswordstatePasswordID);

			// UriBuilder holds path and query separately, so the filled template is split at '?':
			// "api/passwords/7?format=xml" gives path "api/passwords/7" and query "format=xml".
			var queryParts = path.Split('?');

			if (queryParts.Length > 0)
			{
				uriBuilder.Path = queryParts[0];

				if (queryParts.Length > 1)
				{
					uriBuilder.Query = queryParts[1];
				}
			}
			var req = (HttpWebRequest)WebRequest.Create(uriBuilder.Uri);
			// 10000 milliseconds, so a request waits at most ten seconds before GetResponse throws
			// and the blank result is returned.
			req.Timeout = 10000;

			if (credentialConnection.PasswordStateSendAPIKeyThroughHeader)
			{
				// In header mode the key goes only in this APIKey header, since the template's {0}
				// received an empty string.
				req.Headers.Add("APIKey", credentialConnection.PasswordstateAPIKey);
			}

			// Windows credentials are attached only in WinAPI mode; API mode sends the key alone.
			if (credentialConnection.PasswordstateAPIMode == PasswordStateApiMode.WinAPI)
			{
				if (credentialConnection.PasswordStateUseDefaultCredentials)
				{
					req.Credentials = CredentialCache.DefaultNetworkCredentials;
				}
				else
				{
					var winapiCredential = new NetworkCredential();

					// The user's own Passwordstate settings take the place of the username, domain
					// and password stored on this connection.
					if (credentialConnection.PasswordstateUseMyAccountSettings)
					{
						var options = DataSourceService.UserSettings;

						switch (options.PasswordstateCredentialMode)
						{
							case CredentialMode.NoCredential:
								req.Credentials = CredentialCache.DefaultNetworkCredentials;
								break;
							case CredentialMode.Manual:
							case CredentialMode.Custom:
								winapiCredential.UserName = options.PasswordstateUsername;
								winapiCredential.Domain = options.PasswordstateDomain;
								winapiCredential.Password = options.PasswordstatePassword;
								req.Credentials = winapiCredential;
								break;
							case CredentialMode.DataSource:
							case CredentialMode.Link:
								// Looks up a stored connection by ID and reuses its host user
								// name, domain and password.
								var meta = EngineCurrencyManager.DataSourceEngine.FindConnection(options.PasswordstateCredentialID);
								if (meta == null) // cannot find the credential, last option use no credential
								{
									winapiCredential.UserName = string.Empty;
									winapiCredential.Domain = string.Empty;
									winapiCredential.Password = string.Empty;
									break;
								}

								winapiCredential.UserName = meta.HostUserName;
								winapiCredential.Domain = meta.HostDomain;
								winapiCredential.Password = meta.HostPassword;
								req.Credentials = winapiCredential;
								break;
						}
					}
					else
					{
						winapiCredential.UserName = credentialConnection.PasswordstateUsername;
						winapiCredential.Domain = credentialConnection.PasswordstateDomain;
						winapiCredential.Password = credentialConnection.PasswordstatePassword;

						req.Credentials = winapiCredential;
					}
				}
			}

			try
			{

				// HttpWebRequest throws a WebException for error status codes, which the catch
				// below records in LastError.
				var response = (HttpWebResponse)req.GetResponse();

				// A success code other than 200 skips deserialization and falls through to the
				// blank result with LastError still null.
				if (response.StatusCode == HttpStatusCode.OK)
				{
					using (var reader = response.GetResponseStream())
					{
						if (reader != null)
						{
							using (var reader2 = new StreamReader(reader, Encoding.UTF8))
							{
								// Renaming UserName to Username lets that element bind to the
								// Username properties, and rewriting the WinAPI namespace lets
								// replies from both modes parse under the single namespace passed
								// on the next line.
								var objFromString = reader2.ReadToEnd().Replace("<UserName>", "<Username>").Replace("</UserName>", "</Username>").Replace("http://schemas.datacontract.org/2004/07/PasswordstateWinAPI", "http://schemas.datacontract.org/2004/07/PasswordstateAPI");
								return SerializationManager.LoadObjectFromString(objFromString, type, false, "http://schemas.datacontract.org/2004/07/PasswordstateAPI");
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				LastError = e;
			}

			// Fallback for every failed or non-OK reply: CreateInstance with length 0 builds a
			// zero-length array for array types, otherwise a default instance, so the public
			// methods get an empty value instead of null.
			if (type.IsArray)
			{
				return Activator.CreateInstance(type, 0);
			}
			return Activator.CreateInstance(type);
		}
	}

	/// <summary>
	/// Maps the server's APIKeyType text to three flags by exact, case-sensitive comparison; any
	/// other text, including null, leaves all three false.
	/// </summary>
	[Serializable]
	public class RDMAPIKeyType
	{
		private const string INVALID_KEY = "Invalid Key";
		private const string PASSWORD_LIST = "Password List";
		private const string SYSTEM_SETTINGS = "System Settings";

		public string APIKeyType { get; set; }

		public bool IsInvalidKey => this.APIKeyType == INVALID_KEY;

		public bool IsPasswordListKey => this.APIKeyType == PASSWORD_LIST;

		public bool IsSystemApiKey => this.APIKeyType == SYSTEM_SETTINGS;
	}

	[Serializable]
	public class RDMPassword
	{
		public const string NAME_FORMAT = "{0} ({1})";

		public string Description { get; set; }

		/// <summary>
		/// Reads the XML Title element into Name.
		/// </summary>
		[XmlElement(ElementName = "Title")]
		public string Name { get; set; }

		public int PasswordID { get; set; }

		public string Username { get; set; }

		/// <summary>
		/// Name "Web01" with PasswordID 42 gives "Web01 (42)".
		/// </summary>
		public override string ToString()
		{
			return string.Format(NAME_FORMAT, Name, PasswordID);
		}
	}
}
