/*
 * Connects a user who already has a sign-in record in LucidAuthenticationManager to a hub.
 * ConnectToHub finds that record by email and builds a HubClient whose requests pass through
 * HubClientDelegate. It then checks the hub's reported version, pre-logs in, unwraps the hub key
 * with the user's key pair and finally logs in. The pre-login and key-unwrap failures come back as
 * a HubAuthenticationResponse with isSuccess false. Errors from the health call and the final
 * login are not caught here. InitHubClient also stores the exception callback in the static
 * OnHandleException, which the delegate reads, so the most recently built client decides where
 * delegate errors are reported.
 */
using Daldevel.Cryptography;
using Daldevel.Hub.Clients;
using Daldevel.Hub.Core.Entities;
using Daldevel.Hub.Core.Delegate;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.Hub.Core.Authentication
{
    public static class HubAuthenticationManager
    {
        /// <summary>
        /// One value shared by every client. HubClientDelegate invokes it on refresh and resend
        /// failures. Each InitHubClient call replaces it, and a null argument clears it.
        /// </summary>
        public static EventHandler<Exception> OnHandleException { get; private set; }

        public static async Task<HubAuthenticationResponse> ConnectToHub(string host, string username, EventHandler<Exception> onHandleException = null)
        {
            // The record must exist before connecting because it supplies the encrypted private
            // key and key pair used below. Matching is an exact, case-sensitive string comparison,
            // and the first match wins.
            var lucidAuthInformation = LucidAuthenticationManager.LucidAuthenticationInformations.FirstOrDefault(a => a.CurrentUserEmail == username);
            if (lucidAuthInformation == null)
            {
                return new HubAuthenticationResponse
                {
                    ErrorMessage = "Could not find lucid authentication",
                    isSuccess = false
                };
            }

            var hubClient = InitHubClient(host, username, onHandleException);
            var healthz = hubClient.GetHealthz();
            // System.Version parses the dotted text, so 2020.1.0 gives Major 2020. Text that is
            // not a valid version makes the constructor throw.
            var hubVersion = new Version(healthz.Version);

            // A hub reporting 2019.3 has Major 2019 and gets the migrator message before any login
            // traffic is sent.
            if (hubVersion.Major < 2020)
            {
                return new HubAuthenticationResponse
                {
                    ErrorMessage = MsgResources.YourDaldevelPasswordHubVersionIsOutdatedPleaseUseMigratorToUpgrade,
                    isSuccess = false
                };
            }

            Daldevel.Hub.Clients.AuthenticationResult authenticationResult = null;
            try
            {
                authenticationResult = await hubClient.PreLoginAsync();
            } catch (Exception e)
            {
                return new HubAuthenticationResponse
                {
                    ErrorMessage = "Unknown error: " + e.Message,
                    isSuccess = false
                };
            }

            // A null result, a missing user, a missing encrypted hub key and a disabled user all
            // produce the same Access denied answer.
            if (authenticationResult?.AuthenticatedUser == null ||
                authenticationResult.EncryptedHubKey == null ||
                !authenticationResult.AuthenticatedUser.IsEnabled)
            {
                return new HubAuthenticationResponse
                {
                    ErrorMessage = "Access denied",
                    isSuccess = false
                };
            }

            // Decrypt hub key

            byte[] hubKey = null;
            try
            {
                // The key is unwrapped in two stages. The stored private key is base64url-decoded
                // and decrypted with the local key pair's private key. That result then decrypts
                // the hub key, which arrives in standard base64 instead of base64url.
                byte[] userPrivateKey = Managed.DecryptAsymmetric(Cryptography.Utils.DecodeFromBase64Url(lucidAuthInformation.EncryptedUserPrivateKey), lucidAuthInformation.KeyPair.PrivateKey);
                byte[] encryptedHubKey = Cryptography.Utils.DecodeFromBase64(authenticationResult.EncryptedHubKey);

                hubKey = Managed.DecryptAsymmetric(encryptedHubKey, userPrivateKey);
            } 
            catch (Exception)
            {
                // Any decoding or decryption failure in either stage is reported as a missing
                // invitation.
                return new HubAuthenticationResponse
                {
                    ErrorMessage = "Please contact your administrator to request an invitation.",
                    isSuccess = false
                };
            }

            // This is reached only when DecryptAsymmetric returns null instead of throwing.
            if (hubKey == null)
            {
                return new HubAuthenticationResponse
                {
                    ErrorMessage = "Unknown error",
                    isSuccess = false
                };
            }

            // Only an exact 200 counts as success. The client and the key are returned in both
            // cases, so callers must check isSuccess.
            var loginResponse = await hubClient.LoginAsync();
            var loginSuccess = loginResponse.StatusCode == 200;
            return new HubAuthenticationResponse
            {
                HubClient = hubClient,
                HubKey = hubKey,
                isSuccess = loginSuccess,
                ErrorMessage = loginSuccess ? string.Empty : "Unknown error"
            };
        }

        /// <summary>
        /// Every request from the returned client goes through a HubClientDelegate bound to
        /// username, with a 30-minute timeout.
        /// </summary>
        public static HubClient InitHubClient(string host, string username, EventHandler<Exception> onHandleException = null)
        {
            var httpClient = new HttpClient(new HubClientDelegate(username, null))
            {
                Timeout = TimeSpan.FromMinutes(30)
            };

            var hubClient = new HubClient(host, httpClient);
            OnHandleException = onHandleException;
            return hubClient;
        }
    }
}
