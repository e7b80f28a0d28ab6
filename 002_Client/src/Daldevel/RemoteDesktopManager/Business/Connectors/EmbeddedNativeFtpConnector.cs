/*
 * Creates the embedded view for native FTP connections, registered under both values of the
 * descriptor attribute's flag. CreateFrame copies the connection's Ftp settings onto a new
 * FtpClient in a fixed order: transfer and logging options, host and credentials, security mode
 * and its channel flags, then either an SSH tunnel or a proxy. Any exception along the way is
 * logged and turns into null, which makes EmbeddedConnector.Connect return no result.
 */
using Client;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using Client.Interfaces;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using System;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    [ConnectorForConnectionTypeDescriptor(typeof(NativeFtpConnectionTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(NativeFtpConnectionTypeDescriptor), true)]
    public class EmbeddedNativeFtpConnector : EmbeddedConnector
    {
        protected override IEmbeddedView CreateFrame(EmbeddedConnectionResult connectionResult)
        {
            try
            {
                var client = new FtpClient();
                // The transfer buffer size is fixed at 20000 and does not come from the
                // connection.
                client.TransferBufferSize = 20000;
                client.IsPassive = connectionResult.Connection.Ftp.PassiveMode;
                client.VerboseLevel = (short)connectionResult.Connection.Ftp.VerboseLevel;
                client.IsCommandReplyLogEnabled = connectionResult.Connection.Ftp.CommandReplyLogEnabled;

                client.Host = connectionResult.Connection.Ftp.Host;
                client.Port = connectionResult.Connection.Ftp.Port;
                client.User = connectionResult.Connection.Ftp.UserName;

                // When the user must be asked every time, no stored password is put on the client.
                if (!connectionResult.Connection.Ftp.AlwaysAskForPassword)
                {
                    var secureStr = connectionResult.Connection.Ftp.Password.ToSecretString();
                    client.Password = secureStr;
                }

                // A security value outside these three cases leaves client.Security at the
                // FtpClient default.
                switch (connectionResult.Connection.Ftp.SecurityType)
                {
                    case FtpSecurityType.None:
                        client.Security = FtpClient.SecurityType.None; break;
                    case FtpSecurityType.Explicit:
                        client.Security = FtpClient.SecurityType.Explicit; break;
                    case FtpSecurityType.Implicit:
                        client.Security = FtpClient.SecurityType.Implicit; break;
                }


                // TLS, SSL and channel flags are copied only when Security is not None; otherwise
                // they keep the client's defaults.
                if (client.Security != FtpClient.SecurityType.None)
                {
                    client.IsTlsEnabled = connectionResult.Connection.Ftp.TLS;
                    client.IsSslEnabled = connectionResult.Connection.Ftp.SSL;
                    client.IsControlChannelClear = connectionResult.Connection.Ftp.ClearCommandChannel;
                    client.IsDataChannelSecure = connectionResult.Connection.Ftp.SecureTransfers;
                }

                // SSH tunnelling wins: with UseFtpOverSsh set, the proxy branch is skipped even if
                // UseProxy is also true.
                if (connectionResult.Connection.Ftp.UseFtpOverSsh)
                {
                    // The key is optional; when none resolves, the SSH user name, password, host
                    // and port are still set below.
                    var key = PrivateKeyManager.ResolvePrivateKey(connectionResult.Connection);
                    var username = connectionResult.Connection.Ftp.FtpSshUserName;
                    if (key != null)
                    {
                        // A non-empty override user name on the key replaces FtpSshUserName as the
                        // proxy user.
                        if (!string.IsNullOrEmpty(key.PrivateKeyOverrideUsername))
                        {
                            username = key.PrivateKeyOverrideUsername;
                        }

                        // Exactly one key source is filled: key content goes to SshKeyData, a key
                        // file to SshKeyPath, and the other is set to an empty string.
                        if (key.PrivateKeyType == PrivateKeyType.Content)
                        {
                            client.SshKeyPath = string.Empty;
                            client.SshKeyData = key.PrivateKeyData;
                        }
                        else
                        {
                            client.SshKeyPath = key.PrivateKeyFileName;
                            client.SshKeyData = string.Empty;
                        }

                        // The stored passphrase is used only when the user is not meant to be
                        // prompted for it.
                        if (!connectionResult.Connection.Ftp.PrivateKeyPromptForPassPhrase)
                        {
                            var secureStr = connectionResult.Connection.Ftp.PrivateKeyPassPhrase.ToSecretString();
                            client.SshKeyPassword = secureStr;
                        }
                    }

                    client.ProxyHost = connectionResult.Connection.Ftp.FtpSshHost;
                    client.ProxyUser = username;
                    // The SSH password is set whether or not a private key was found.
                    var secureStrPassword = connectionResult.Connection.Ftp.FtpSshPassword.ToSecretString();
                    client.ProxyPassword = secureStrPassword;
                    client.ProxyPort = connectionResult.Connection.Ftp.FtpSshPort;
                    client.ProxyType = ProxyType.Ssh;
                }
                else if (connectionResult.Connection.Ftp.UseProxy)
                {
                    client.ProxyHost = connectionResult.Connection.Ftp.ProxyUrl;
                    client.ProxyUser = connectionResult.Connection.Ftp.ProxyUserName;
                    var secureStrPassword = connectionResult.Connection.Ftp.ProxyPassword.ToSecretString();
                    client.ProxyPassword = secureStrPassword;
                    client.ProxyPort = connectionResult.Connection.Ftp.ProxyPort;

                    // HTTP, SOCKS4 and SOCKS4A map one to one; any other value, SOCKS5 included,
                    // becomes Socks5.
                    switch (connectionResult.Connection.Ftp.ProxyType)
                    {
                        case FtpProxyType.HTTP:	client.ProxyType = ProxyType.Http; break;
                        case FtpProxyType.SOCKS4:	client.ProxyType = ProxyType.Socks4; break;
                        case FtpProxyType.SOCKS4A:	client.ProxyType = ProxyType.Socks4A; break;
                        default:	client.ProxyType = ProxyType.Socks5; break;
                    }
                }

                return new EmbeddedNativeFtpView(connectionResult);
            }
            catch (Exception exception)
            {
                // Uses LogError rather than the silent logging used by the other embedded
                // connectors.
                LogManager.LogError(exception);
                return null;
            }
        }
    }
}
