/*
 * Fetches a credential from a Secret Server through a SecretServerReader opened for one Execute
 * call. The secret is chosen in priority order: a name filter with variables expanded and looked
 * up by name, then the stored secret ID after checking that it exists, then a picker in Auto mode.
 * The result is applied either as a plain user name, domain and password, or in private-key mode
 * as an SSH2 key installed on the owner's protocol settings. InjectDynamicValue presets the stored
 * secret ID from the owner's dynamic value.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business
{
	using Daldevel.RemoteDesktopManager.Kernel;
	public class CredentialSecretServerResolver : CredentialResolver
	{
		public CredentialSecretServerResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Auto)
		{
		}

		public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
		{
			// Cancel mode stops resolution before any server contact.
			if (this.CredentialResolveMode == CredentialResolveMode.Cancel)
			{
				return false;
			}

			CredentialsConnection credentialConnection = credConnection.Credentials;
			using (SecretServerReader reader = new SecretServerReader(credentialConnection))
			{
				// If the proxy is not connected, resolution fails without any message from this
				// method.
				if (!reader.Proxy.IsConnected)
				{
					return false;
				}

				string secretId = credentialConnection.SecretServerSecretId;
				string secretName = VariableManager.ExpandVariables(credentialConnection.SecretServerFilter);

				// With no filter, a stored ID is checked first, so a stale ID reports "not found".
				// This dialog is shown through the UI service directly, so Silent mode does not
				// suppress it.
				if (string.IsNullOrEmpty(secretName) && !string.IsNullOrEmpty(credentialConnection.SecretServerSecretId) &&!reader.Proxy.IsSecretIdExists(credentialConnection.SecretServerSecretId))
				{
					Kernel.UIService.ShowErrorMessage(MsgResources.CredentialNotFound, false);
					return false;
				}

				// A filter overrides the stored ID. For example, a filter that expands to "web01"
				// is looked up by name, and the ID found is used for this call only; the stored
				// SecretServerSecretId is not changed.
				if (!string.IsNullOrEmpty(secretName))
				{
					secretId = reader.Proxy.GetIDByName(secretName);
					if(string.IsNullOrEmpty(secretId))
					{
						Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.UnableToFindSecretNameX, secretName), false);
						return false;
					}
				}

				// The picker is only reached when neither a filter nor an ID is configured, and
				// only Auto mode may show it.
				if (string.IsNullOrEmpty(secretName) && string.IsNullOrEmpty(credentialConnection.SecretServerSecretId))
				{
					if (this.CredentialResolveMode != CredentialResolveMode.Auto)
					{
						return false;
					}

					secretId = GetSecretID(credentialConnection, reader);
					if (string.IsNullOrEmpty(secretId))
					{
						return false;
					}
				}

				var creds = reader.Proxy.GetCredentials(secretId);
				
				if (creds == null)
				{
					return false;
				}

				// A non-empty ErrorMessage from the server is logged and shown, and the call fails
				// even if credential fields came back.
				if (!string.IsNullOrEmpty(creds.ErrorMessage))
				{
					LogManager.LogSilentError($"SecretServer returned error {creds.ErrorMessage}", true);
					Kernel.UIService.ShowErrorMessage(creds.ErrorMessage, false);
					return false;
				}

				if (credentialConnection.SecretServerCredentialMode == SecretServerCredentialMode.PrivateKey)
				{
					DataPrivateKey privateKey = new DataPrivateKey();
					privateKey.PrivateKeyData = creds.PrivateKey;
					// The key is always treated as SSH2, and its passphrase comes from the server,
					// so the passphrase prompt is turned off.
					privateKey.PrivateKeyType = PrivateKeyType.Ssh2;
					privateKey.PrivateKeyPassPhrase = creds.PrivateKeyPassword;
					privateKey.PrivateKeyPromptForPassPhrase = false;
					this.DataPrivateKey = privateKey;

					// As in the private-key resolver, key-capable types outside this switch keep
					// the key only on DataPrivateKey, not on the owner.
					ConnectionTypeDescriptor connectionDescriptor = ConnectionTypeManager.Find(owner);
					if (connectionDescriptor != null)
					{
						if (connectionDescriptor.SupportPrivateKey)
						{
							switch (owner.ConnectionType)
							{
								case ConnectionType.SSHShell:
								case ConnectionType.Mosh:
								case ConnectionType.Telnet:
									owner.Terminal.SetPrivateKey(privateKey);
									break;

								case ConnectionType.FTP:
								case ConnectionType.FTPS:
									owner.Ftp.SetPrivateKey(privateKey);
									break;

								case ConnectionType.PuTTY:
									owner.Putty.SetPrivateKey(privateKey);
									break;

								case ConnectionType.SCP:
									owner.Scp.SetPrivateKey(privateKey);
									break;

								case ConnectionType.WebDav:
									owner.WebDav.SetPrivateKey(privateKey);
									break;
							}
						}
					}
					this.DataPrivateKey = privateKey;

					// An empty override falls back to the server's value; the same rule applies to
					// the domain on the next line.
					this.UserName = string.IsNullOrEmpty(credentialConnection.SecretServerPrivateKeyModeUsername) ? creds.Username : credentialConnection.SecretServerPrivateKeyModeUsername;
					this.Domain = string.IsNullOrEmpty(credentialConnection.SecretServerPrivateKeyModeDomain) ? creds.Domain : credentialConnection.SecretServerPrivateKeyModeDomain;
					// In key mode the password is the configured one, not anything returned by the
					// server.
					this.Password = credentialConnection.SecretServerPrivateKeyModePassword;
				}
				else
				{
					this.UserName = creds.Username;
					string ssdomain = creds.Domain;
					// When trimming is on, only the part before the first dot is kept, so
					// "corp.local" becomes "corp".
					if (!string.IsNullOrEmpty(ssdomain) && credentialConnection.SecretServerTrimMachineDomainAfterFirstDot)
					{
						ssdomain = ssdomain.Split('.')[0];
					}
					this.Domain = ssdomain;
					this.Password = creds.Password;
				}
			}

			return true;
		}

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string dynamicVal = CredentialResolver.GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicVal))
            {
                return;
            }
            // The whole dynamic value is taken as the secret ID, and prompting is turned off.
            credentialConnection.SecretServerSecretId = dynamicVal;
            credentialConnection.PromptForCredential = false;
        }

        /// <summary>
        /// Returns the picked secret's ID as a string, or null when the picker returns no result.
        /// </summary>
        private string GetSecretID(CredentialsConnection credentialConnection, SecretServerReader reader)
		{
			var result = Kernel.UIService.ShowSelectSecretServerEntry(credentialConnection, reader);

			if (result != null)
			{
				return result.SecretId.ToString();
			}

			return null;
		}
	}
}
