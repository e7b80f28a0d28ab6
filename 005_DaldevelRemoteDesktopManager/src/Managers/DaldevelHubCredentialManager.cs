/*
 * Keeps an in-memory registry of authenticated hub sessions, keyed by host and username, and
 * serves vaults and connections from it. Connect checks the server version, runs a pre-login,
 * recovers the hub key by decrypting the user's private key and then the hub's encrypted key, and
 * only then logs in and records the session. The read methods look the session up by host and
 * username and pass the stored client and hub key to the hub utilities. A read therefore returns
 * null until Connect has succeeded for that host and user.
 */
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using System.Net.Http;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DaldevelHubCredentialManager
    {
        //(byte[], host, username, HubClient)
        public static List<(byte[], string, string, HubClient)> HubClients { get; set; } = new List<(byte[], string, string, HubClient)>();

        public static (bool, string) Connect(HubCredentialWebAuthentication webAuthentication, string host, 
            string username, string privateKeyBase64Url, byte[] privateKeyBytes)
        {
			// The credential delegate sits in the HttpClient pipeline, so every call this
			// HubClient makes, including the health check, carries the supplied web
			// authentication.
			HttpClient client = new HttpClient(new HubClientCredentialDelegate(webAuthentication));
			HubClient hubClient = new HubClient(host, client);

			Version serverVersion = new Version(hubClient.GetHealthz().Version);
            // Only the major part is compared: a server reporting 2019.12.0.0 has major 2019 and
            // is rejected before any login attempt, while 2020.1.0.0 passes.
            if (serverVersion.Major < 2020)
            {
                UIManager.ShowMessage(MsgResources.YourDaldevelPasswordHubVersionIsOutdatedPleaseUseMigratorToUpgrade);
                return (false, null);
            }
            AuthenticationResult response;
            byte[] hubKey;

			try
            {
                response = hubClient.PreLogin();
			}
			catch (ApiException ex)
			{
                UIManager.ShowErrorMessage("Unknown error: " + ex.Message);
				return (false, null);
			}

			// A missing response, user or encrypted hub key, or a disabled user, ends the attempt
			// here. This happens before any decryption is tried.
			if (response?.AuthenticatedUser == null || response.EncryptedHubKey == null || !response.AuthenticatedUser.IsEnabled)
            {
                UIManager.ShowMessage(MsgResources.AccessDenied);
                return (false, null);
            }

            try
            {
                // Two-step unwrap: the base64url private key is first decrypted with the caller's
                // key bytes, and the resulting clear key then decrypts the hub's base64-encoded
                // key. Any failure in either step is reported as an invalid invitation rather than
                // as a crypto error.
                var clearPrivateKey = Cryptography.Managed.DecryptAsymmetric(Cryptography.Utils.DecodeFromBase64Url(privateKeyBase64Url), privateKeyBytes);
                hubKey = Cryptography.Managed.DecryptAsymmetric(Cryptography.Utils.DecodeFromBase64(response.EncryptedHubKey), clearPrivateKey);
            }
            catch (Exception)
            {
                UIManager.ShowMessage(MsgResources.InvitationStateInvalidPleaseContactYourAdministratorToRequestAnInvitation);
                return (false, null);
            }

            if (hubKey == null)
            {
                UIManager.ShowMessage(MsgResources.UnknownError);
                return (false, null);
            }

            
            // The actual login happens only after the hub key is recovered. A repeated successful
            // connect replaces the earlier entry for the same host and user.
            var loginResponse = hubClient.Login();
            if (loginResponse.StatusCode == 200)
            {
                var normalizedHost = host.TrimStart("http://").TrimStart("https://");
                HubClients.RemoveAll(h => h.Item2.TrimStart("http://").TrimStart("https://") == normalizedHost && h.Item3 == username);
                HubClients.Add((hubKey, host, username, hubClient));
            }
            // The username is returned whether or not the status is 200, so callers must test the
            // boolean. Only the earlier early exits return a null username.
            return (loginResponse.StatusCode == 200, username);
		}

        public static Connection GetConnection(string host, string username, Guid repositoryID, Guid connectionID)
        {
            var hubInformation = GetHubAuthInformation(host, username);
            // With no matching session, FirstOrDefault yields a default tuple whose fields are all
            // null. A null client in Item4 is the signal that Connect has not succeeded for this
            // host and user.
            if (hubInformation.Item4 == null) // HubClient
                return null;

            return Daldevel.Hub.Core.HubClientUtils.GetConnectionFromHubVault(hubInformation.Item4, hubInformation.Item1,
                    repositoryID, connectionID);
        }

        public static List<Connection> GetConnections(string host, string username, Guid repositoryID)
        {            
            var hubInformation = GetHubAuthInformation(host, username);

            if (hubInformation.Item4 == null) // HubClient
                return null;

            return
                Daldevel.Hub.Core.HubClientUtils.GetConnectionsFromHubVault(hubInformation.Item4, hubInformation.Item1,
                    repositoryID);
        }

        /// <summary>
        /// Both the argument and each stored host pass through the same pair of TrimStart calls
        /// before comparison. This lets a host given with one prefix match an entry stored with the
        /// other.
        /// </summary>
        public static (byte[], string, string, HubClient) GetHubAuthInformation(string host, string username)
        {
            host = host.TrimStart("http://").TrimStart("https://");
            return HubClients.FirstOrDefault(h => h.Item2.TrimStart("http://").TrimStart("https://") == host && h.Item3 == username);
        }

        public static HubClient GetHubClient(string host, string username)
        {
            host = host.TrimStart("http://").TrimStart("https://");
            // Taking Item4 from a default value tuple is safe and gives null when there is no
            // match.
            return HubClients.FirstOrDefault(h => h.Item2.TrimStart("http://").TrimStart("https://") == host && h.Item3 == username).Item4;
        }

        public static Vault GetVault(string host, string username, Guid vaultID)
        {
			HubClient hubClient = GetHubClient(host, username);

			if (hubClient == null)
                return null;

            var vaultWithError = Daldevel.Hub.Core.HubClientUtils.GetVault(hubClient, vaultID);

            // A vault lookup error is logged and shown, but Item1 is still returned. GetVaults
            // instead returns null whenever an error is present.
            if (vaultWithError.Item2 != null)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(vaultWithError.Item2);
                UIService.ShowErrorMessage(vaultWithError.Item2.Message, false);
            }

            return vaultWithError.Item1;
        }
        
        public static Vault[] GetVaults(string host, string username)
        {
			HubClient hubClient = GetHubClient(host, username);

			if (hubClient == null)
                return null;

            var vaultWithError = Daldevel.Hub.Core.HubClientUtils.GetVaults(hubClient);

            if (vaultWithError.Item2 != null)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(vaultWithError.Item2);
                UIService.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, vaultWithError.Item2.Message), false);
                return null;
            }

            return vaultWithError.Item1;
        }

        private static void OnHandleException(object sender, Exception e)
        {
            LogManager.LogSilentErrorWithoutErrorHandling(e);
        }
    }
}
