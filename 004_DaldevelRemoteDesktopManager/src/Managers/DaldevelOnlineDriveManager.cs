/*
 * Connects to the Remote Desktop Manager Online service and lists its drive data sources. A client
 * is created lazily through WebProxy and reused until Dispose or a failed login in
 * GetDriveDataSources clears the webProxy field, after which the next access builds a new one. The
 * public Login checks the configured server, skips the server when IsLogged is already set, and
 * otherwise runs the prompting login behind a wait dialog. It then maps the login result to either
 * the client or a user message and null. Logoff clears IsLogged and resets the client so that the
 * next call logs in again.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class DaldevelOnlineDriveManager : IDisposable, ICloudDataSource
    {
        /// <summary>
        /// Sent both when the web client is created and on every login call, so it pre-fills the
        /// prompt each time.
        /// </summary>
        private readonly string initialUsername;

        /// <summary>
        /// Backing field for WebProxy; GetDriveDataSources and UserName read it directly, so both
        /// see null until a client has been created.
        /// </summary>
        private IRDMOClient webProxy;

        /// <summary>
        /// Shows a wait dialog for the length of the blocking login call. The password argument is
        /// passed as null; only the application password is supplied.
        /// </summary>
        private RDMOLoginEntity Login(IRDMOClient client, bool forcePrompt, string source)
        {
            using (WaitProgressHandler dlg = new WaitProgressHandler(MsgResources.ConnectingToRemoteDesktopManagerOnline, 500))
            {
                return client.Login(initialUsername, null, forcePrompt, source, ApplicationPassword);
            }
        }

        public DaldevelOnlineDriveManager(string initialUsername, string serverUrl, bool alwaysAskForPassword, string applicationPassword)
        {
            this.initialUsername = initialUsername;
            Server = serverUrl;
            AlwaysAskForPassword = alwaysAskForPassword;
            ApplicationPassword = applicationPassword;
        }

        public bool AlwaysAskForPassword { get; private set; }

        public string ApplicationPassword { get; private set; }

        public bool IsLogged { get; private set; }

        public bool RequiresCloudAuthentication => true;

        public string Server { get; private set; }

        /// <summary>
        /// Null until a client exists, so the user name is unknown before the first login attempt.
        /// </summary>
        public string UserName => webProxy?.Email;
        
        private IRDMOClient WebProxy
        {
            get
            {
                // The ??= pattern creates the client on first read and returns the same instance
                // afterwards.
                return webProxy ?? (webProxy = CloudManager.CreateWebClient(this, initialUsername));
            }
        }

        public void Dispose()
        {
            // Only drops the reference; the next WebProxy read creates a fresh client.
            webProxy = null;
        }

        /// <summary>
        /// Returns an empty array rather than null when the login is refused or cancelled, so
        /// callers can always enumerate the result.
        /// </summary>
        public RDMODriveDataSourceInfo[] GetDriveDataSources()
        {
            if (!IsLogged)
            {
                // Stores the login result in webProxy, so a failed login sets it to null and
                // discards the old client.
                webProxy = Login(true, BusinessResources.DataSourceType_DOD);
            }

            if (webProxy == null)
            {
                return new RDMODriveDataSourceInfo[] { };
            }

            return webProxy.GetDriveDataSources();
        }

        /// <summary>
        /// Returns the ready client on success. Returns null when no server is set or the login is
        /// refused, and in the refused case the user has already been shown why.
        /// </summary>
        public IRDMOClient Login(bool forcePrompt, string source)
        {
            if (string.IsNullOrEmpty(Server))
            {
                return null;
            }

            IRDMOClient client = WebProxy;
            // Cleared before each attempt so that a cancel from an earlier prompt does not carry
            // over.
            client.UserCanceled = false;

            RDMOLoginEntity loginEntity = null;

            // When already logged in, the existing client is returned without contacting the
            // server again.
            if (IsLogged)
            {
                return client;
            }

            if (!IsLogged)
            {
        	    loginEntity = Login(client, forcePrompt, source);
            }

            // Runs before the result is checked, whatever it is, including a null entity.
            RDMOManager.ProcessMessages(loginEntity);

            if (loginEntity != null && loginEntity.Result.HasValue)
            {
                switch (loginEntity.Result.Value)
                {
                    // Both success results store the returned header on the client and mark the
                    // session as logged in; the grace-period result also warns the user.
                    case RDMOLoginResult.Ok:
                    case RDMOLoginResult.OkInGracePeriod:
                        WebProxy.PersistHeader(loginEntity);
                        IsLogged = true;

                        if (loginEntity.Result == RDMOLoginResult.OkInGracePeriod)
                        {
                            UIService.ShowMessage(MsgResources.YourRemoteDesktopManagerOnlineSubscriptionIsExpiredYouAreInGracePeriod);
                        }
                        return client;
                    case RDMOLoginResult.SubscriptionDisabled:
                        UIService.ShowRDMOExpiredSubscriptionMessage(MsgResources.YourRemoteDesktopManagerOnlineDataSourceIsDisabled);
                        return null;
                    case RDMOLoginResult.OnlyCustomerCanConnect:
                        UIService.ShowRDMOExpiredSubscriptionMessage(MsgResources.YourRemoteDesktopManagerOnlineDataSourceSubscriptionIsExpiredOnlyTheOwnerCanConnect);
                        return null;
                    case RDMOLoginResult.InvalidSubscription:
                        UIService.ShowErrorMessage(MsgResources.TheCurrentDataSourceSubscriptionIsInvalid, false);
                        return null;
                    case RDMOLoginResult.TooManyUsers:
                        UIService.ShowErrorMessage(MsgResources.TooManyUsersConfiguredForTheCurrentRemoteDesktopManagerOnlineSubscription, false);
                        return null;
                    case RDMOLoginResult.Disabled:
                        UIService.ShowErrorMessage(MsgResources.TheUserIsDisabled, false);
                        return null;
                    case RDMOLoginResult.Locked:
                        UIService.ShowErrorMessage(MsgResources.TheUserIsLocked, false);
                        return null;
                    case RDMOLoginResult.NotFound:
                        UIService.ShowErrorMessage(MsgResources.TheUserIsNotFound, false);
                        return null;
                    case RDMOLoginResult.NotApproved:
                        UIService.ShowErrorMessage(MsgResources.TheUserIsNotApproved, false);
                        return null;
                    case RDMOLoginResult.InvalidApiKey:
                        UIService.ShowErrorMessage(MsgResources.InvalidOrDeletedDataSource, false);
                        return null;
                }
            }

            // Reached when there is no entity, no result value, or a result not listed above, and
            // all of these are reported as bad credentials.
            UIService.ShowErrorMessage(MsgResources.InvalidUserNameOrPasswordPleaseVerifyYourCredentials, false);
            return null;
        }

        /// <summary>
        /// The resetCredentials argument is not read here. Clearing IsLogged makes the next Login
        /// contact the server again.
        /// </summary>
        public void Logoff(bool resetCredentials = true)
        {
            IsLogged = false;
            WebProxy.ResetWebClient();
        }

        /// <summary>
        /// The interface call discards the client that Login returns, and runs without forcing the
        /// prompt and with no source.
        /// </summary>
        void ICloudDataSource.Login()
        {
            Login(false, null);
        }
    }
}
