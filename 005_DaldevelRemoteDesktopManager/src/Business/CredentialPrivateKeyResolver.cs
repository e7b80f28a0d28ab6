/*
 * Sets up private-key authentication for the owner entry. Execute takes the user name and password
 * from the override fields and looks up the owner's connection type descriptor. When that type
 * supports private keys, it installs the key built by ToPrivateKey into the protocol settings that
 * the type uses. Nothing here prompts, so HasPromptForCredentials always reports false and every
 * mode except Cancel succeeds.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class CredentialPrivateKeyResolver : CredentialResolver
    {
        public CredentialPrivateKeyResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Auto)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            // Cancel is the only mode that stops this resolver, since it never shows a dialog.
            if (this.CredentialResolveMode == CredentialResolveMode.Cancel)
            {
                return false;
            }

            CredentialsConnection credentialConnection = credConnection.Credentials;
            // The override password is used as it stands, even when empty; an empty override user
            // name keeps the entry's own user name.
            this.UserName = string.IsNullOrEmpty(credentialConnection.PrivateKeyOverrideUsername) ? owner?.HostUserName : credentialConnection.PrivateKeyOverrideUsername;
            this.Password = credentialConnection.PrivateKeyOverridePassword;
            // The key is set directly on the owner's settings objects, so Execute changes the
            // owner entry itself as well as this resolver.
            ConnectionTypeDescriptor connectionDescriptor = Kernel.ConnectionTypeService.Find(owner);

            // If the descriptor is missing or the type lacks key support, no key is installed, but
            // the user name and password above are still returned with true.
            if (connectionDescriptor != null)
            {
                if (connectionDescriptor.SupportPrivateKey)
                {
                    // SSH shell, Mosh and Telnet share the terminal settings, and FTP and FTPS
                    // share the FTP settings. Key-capable types not listed here get no key.
                    switch (owner.ConnectionType)
                    {
                        case ConnectionType.SSHShell:
                        case ConnectionType.Mosh:
                        case ConnectionType.Telnet:
                            owner.Terminal.SetPrivateKey(credentialConnection.ToPrivateKey());
                            break;

                        case ConnectionType.FTP:
                        case ConnectionType.FTPS:
                            owner.Ftp.SetPrivateKey(credentialConnection.ToPrivateKey());
                            break;

                        case ConnectionType.PuTTY:
                            owner.Putty.SetPrivateKey(credentialConnection.ToPrivateKey());
                            break;

                        case ConnectionType.SCP:
                            owner.Scp.SetPrivateKey(credentialConnection.ToPrivateKey());
                            break;

                        case ConnectionType.WebDav:
                            owner.WebDav.SetPrivateKey(credentialConnection.ToPrivateKey());
                            break;
                    }
                }
            }

            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            return false;
        }
    }
}
