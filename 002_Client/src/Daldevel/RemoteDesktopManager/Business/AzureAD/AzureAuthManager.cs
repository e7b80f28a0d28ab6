/*
 * Signs a user in to Azure AD through an interactive view and keeps the resulting token for the
 * session. Initialize must run first: it checks the server settings into Valid, copies them into
 * the static fields and builds a context. While Valid is false, Authenticate does nothing and
 * returns null. Every context shares one file-backed token cache, and LogOut clears it only when
 * Initialize decided that the login should not persist.
 */
using Daldevel.ADAL;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using Client.Interfaces;
using Client.Views.Login;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.AzureAD
{
    public static class AzureAuthManager
    {
        private static readonly Uri aadInstance = new Uri("https://login.microsoftonline.com/");

        /// <summary>
        /// Created once, when the type is first used, and loaded from the local application
        /// directory, so tokens from an earlier run are available to each new context.
        /// </summary>
        private static readonly FileToken tokenCache = new FileToken(FileManager.LocalApplicationDirectory);

        private static string clientID;

        /// <summary>
        /// Set by Initialize. For example, mode Persist with the policy flag off gives false, so
        /// LogOut keeps the cached tokens.
        /// </summary>
        private static bool clearCache;

        private static Uri redirectUri;

        private static string resourceID;

        // Authority for your application
        private static string tenantID;

        public static AuthenticationContext AuthContext { get; set; }

        public static AuthenticationResult AuthResult { get; set; }

        public static bool Valid { get; private set; }

        public static string Authenticate(string username)
        {
            if (Valid)
            {
                try
                {
                    // A fresh context is built with the user's name on each call, unlike the one
                    // Initialize builds with no name, but it reuses the shared cache.
                    AuthContext = new AuthenticationContext(aadInstance, tenantID, resourceID, clientID, redirectUri, username, tokenCache);

                    var authenticationView = ThreadManager.InvokeAndReturn(() => new Client.Views.Login.AzureAuthenticationView(), false, false);

                    var generateTokenTask = AuthContext.AcquireTokenAsync(authenticationView);

                    // Blocks until the token request ends. Canceled is read only afterwards, so a
                    // closed view becomes a cancel exception rather than a stored token.
                    var token = generateTokenTask.GetAwaiter().GetResult();

                    if (authenticationView.Canceled)
                    {
                        throw new UserCancelConnectionException();
                    }

                    AuthResult = token;

                    return token.UserInfo.DisplayableId;
                }
                catch (UserCancelConnectionException ex)
                {
                    // Cancellation is passed on to the caller; any other failure below is logged
                    // and the method returns null.
                    throw ex;
                }
                catch (Exception ex)
                {
                    LogManager.LogInfo(string.Format(MsgResources.FailedToGetOffice365TokenForUserX, username));
                    LogManager.LogError(ex);
                }
            }

            return null;
        }

        public static void Initialize(WebServerInfo wsi, string cachePath, bool alwaysPrompt, AzureInteractiveMode azureInteractiveMode)
        {
            Validate(wsi);

            // Computed before the Valid check, so LogOut follows the mode even when the settings
            // were incomplete.
            clearCache = azureInteractiveMode != AzureInteractiveMode.Persist || PolicyManager.Policy.DisableAzureInteractivePersistentLogin;

            if (Valid)
            {
                tenantID = wsi.AzureADTenantID;                                                 // Authority for your application
                clientID = wsi.AzureADClientID;                                                 // Client ID, also known as Application ID
                redirectUri = new Uri(wsi.AzureADRedirectUri);                                  // Your Redirect URI
                resourceID = wsi.AzureADResourceId;                                             // This is the AppID URI, a unique identifier for the app

                AuthContext = new AuthenticationContext(aadInstance, tenantID, resourceID, clientID, redirectUri, null, tokenCache);
            }
        }

        public static void LogOut()
        {
            if (clearCache)
            {
                // The null-conditional calls let LogOut run before any context was created.
                AuthContext?.TokenCache?.ClearTokens();
            }
            AuthResult = null;
        }

        private static void Validate(WebServerInfo wsi)
        {
            // Starts true, and any of the four settings being null or empty turns it false; all
            // four are needed to build the context.
            Valid = true;

            if (string.IsNullOrEmpty(wsi.AzureADTenantID))
            {
                Valid = false;
            }
            if (string.IsNullOrEmpty(wsi.AzureADClientID))
            {
                Valid = false;
            }
            if (string.IsNullOrEmpty(wsi.AzureADResourceId))
            {
                Valid = false;
            }
            if (string.IsNullOrEmpty(wsi.AzureADRedirectUri))
            {
                Valid = false;
            }
        }
    }
}
