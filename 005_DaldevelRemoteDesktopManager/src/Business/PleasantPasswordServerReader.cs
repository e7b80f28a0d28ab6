/*
 * Wraps a PassMan client to read Pleasant Password Server credentials, credential passwords and
 * the folder hierarchy, or to validate access. Each public call builds a fresh client through
 * GetClient inside a using block and disposes it on return. Host settings (URL, port) follow
 * HostSource, and login settings (user name, password) follow HostCredentialSource. Each pair is
 * read independently from either the connection or the user's account settings. Failures are
 * caught, stored in LastError and logged; only authentication errors are shown to the user, and
 * the call then returns null or false.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Managers;
    using PassMan.Client;
    using PassMan.Client.ServiceModels;
    using System;

    public class PleasantPasswordServerReader : IDisposable
    {
        #region Variables

        /// <summary>
        /// Supplies the source flags and the connection-level values that the private properties
        /// read.
        /// </summary>
        private readonly CredentialsConnection connection;

        #endregion

        public PleasantPasswordServerReader(CredentialsConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Returns the last exception that occured.
        /// </summary>
        public Exception LastError { get; private set; }

        /// <summary>
        /// Unlike the endpoints, which read BaseUri directly and let errors reach the callers'
        /// catch blocks, this logs any exception from building the URI and returns null.
        /// </summary>
        public Uri Uri
        {
            get
            {
                try
                {
                    return BaseUri;
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex, true);
                    return null;
                }

            }
        }

        /// <summary>
        /// Re-evaluated on every read, including the settings check, which may show a dialog. It
        /// returns null when that dialog is declined or no web URL is set.
        /// </summary>
        private Uri BaseUri
        {
            get
            {
                if (!CheckForMyAccountSettings())
                    return null;

                if (string.IsNullOrEmpty(WebUrl))
                    return null;

                UriBuilder url = new UriBuilder(WebUrl);
                // The port always comes from the same source as WebUrl, and the decimal value is
                // truncated to an int.
                url.Port = (int)Port;

                if (!string.IsNullOrEmpty(WebUrl) && !WebUrl.StartsWith("http"))
                {
                    url.Scheme = "https";
                }
                return url.Uri;
            }
        }

        private string Password
        {
            get 
            {
                if (connection.HostCredentialSource == CredentialHostResolvingSource.MyAccountSettings)
                {
                    return Kernel.DataSourceService.UserSettings.PleasantPasswordServerPassword;
                }
                else
                    return connection.PleasantPasswordServerPassword;
            }
        }

        private decimal Port
        {
            get 
            {
                if (connection.HostSource == CredentialHostResolvingSource.MyAccountSettings)
                {
                    return Kernel.DataSourceService.UserSettings.PleasantPasswordServerPort;
                }
                else
                    return connection.PleasantPasswordServerPort;
            }
        }

        private string ServiceEndPoint
        {
            get
            {
                return new Uri(BaseUri, "api/v3/rest").ToString();
            }
        }

        private string TokenEndPoint
        {
            get
            {
                return new Uri(BaseUri, "OAuth2/Token").ToString();
            }
        }

        private string UserName
        {
            get 
            {
                if (connection.HostCredentialSource == CredentialHostResolvingSource.MyAccountSettings)
                {
                    return Kernel.DataSourceService.UserSettings.PleasantPasswordServerUserName;
                }
                else
                    return connection.PleasantPasswordServerUserName; 
            }
        }

        private string WebUrl
        {
            get
            {
                if (connection.HostSource == CredentialHostResolvingSource.MyAccountSettings)
                {
                    return Kernel.DataSourceService.UserSettings.PleasantPasswordServerWebUrl;
                }
                else
                    return connection.PleasantPasswordServerWebUrl; 
            }
        }

        /// <summary>
        /// Nothing to release, since each client is disposed within the call that created it.
        /// </summary>
        public void Dispose()
        {
        }

        public SCredential GetCredential(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            try
            {
                using (var client = GetClient())
                {
                    if (client == null)
                        return null;

                    // An id that is not a GUID makes the Guid constructor throw FormatException,
                    // which the catch below records.
                    return client.GetCredential(new Guid(id));
                }
            }
            catch (Exception ex)
            {
                // GetClient clears LastError at the start of each call, so it holds only the
                // latest failure. An empty id returns before that and leaves LastError unchanged.
                LastError = ex;

                Daldevel.RemoteDesktopManager.Managers.LogManager.LogSilentError(ex, true);
                // Only authentication failures reach the user; all other errors are logged
                // silently.
                if (ex is PassManAuthException)
                {
                    Kernel.UIService.ShowErrorMessage(ex.Message, false);
                }
                return null;
            }
        }

        public string GetCredentialPassword(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            try
            {
                using (var client = GetClient())
                {
                    if (client == null)
                        return null;

                    // Same flow as GetCredential, but returns only the password string for the
                    // credential.
                    return client.GetCredentialPassword(new Guid(id));
                }
            }
            catch (Exception ex)
            {
                LastError = ex;

                Daldevel.RemoteDesktopManager.Managers.LogManager.LogSilentError(ex, true);
                if (ex is PassManAuthException)
                {
                    Kernel.UIService.ShowErrorMessage(ex.Message, false);
                }
                return null;
            }
        }

        public SCredentialGroup GetDatabaseHierarchy()
        {
            try
            {
                using (var client = GetClient())
                {
                    if (client == null)
                        return null;

                    // Needs no id, so the only early exit is a null client.
                    return client.GetDatabaseHierarchy();
                }
            }
            catch (Exception ex)
            {
                LastError = ex;

                Daldevel.RemoteDesktopManager.Managers.LogManager.LogSilentError(ex, true);
                if (ex is PassManAuthException)
                {
                    Kernel.UIService.ShowErrorMessage(ex.Message, false);
                }
                return null;
            }
        }

        public bool Validate()
        {
            try
            {
                using (var client = GetClient())
                {
                    if (client == null)
                        return false;

                    // The root group lookup serves as a login and connectivity check; its result
                    // is discarded.
                    client.GetRootCredentialGroupId();

                    return true;
                }
            }
            catch (Exception ex)
            {
                LastError = ex;

                Daldevel.RemoteDesktopManager.Managers.LogManager.LogSilentError(ex, true);
                if (ex is PassManAuthException)
                {
                    Kernel.UIService.ShowErrorMessage(ex.Message, false);
                }
                return false;
            }
        }

        private bool CheckForMyAccountSettings()
        {
            // The settings dialog appears only when a source is the account settings and its
            // required value is empty: the user name for login, the web URL for host. Password and
            // port are not checked.
            if (
                (connection.HostCredentialSource == CredentialHostResolvingSource.MyAccountSettings && string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.PleasantPasswordServerUserName)) ||
                (connection.HostSource == CredentialHostResolvingSource.MyAccountSettings && string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.PleasantPasswordServerWebUrl)))
            {
                // The dialog's result decides whether the caller goes on or returns null or false.
                return Kernel.UIService.ShowPleasantPasswordServerMyAccountSettings(connection);
            }
            
            return true;
        }

        private PassManClient GetClient()
        {
            // Reset before any work, so a call that fails earlier than this keeps the previous
            // error.
            LastError = null;

            if (!CheckForMyAccountSettings())
                return null;

            // The endpoints are computed from BaseUri here, so the settings check runs again for
            // each of them.
            var client = new PassManClient(TokenEndPoint, ServiceEndPoint, UserName, Password, UntrustedCertificateQuery);
            return client;
        }

        /// <summary>
        /// Passed to the client as its untrusted-certificate callback and always answers false.
        /// </summary>
        private bool UntrustedCertificateQuery()
        {
            return false;
        }
    }
}
