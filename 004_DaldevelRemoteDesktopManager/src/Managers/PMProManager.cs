/*
 * Talks to a PMPro server over its JSON REST API and manages the per-user auth tokens kept in the
 * user settings. Each lookup builds a RestClient from host and port and gets its RestRequest from
 * one of the Get...Request builders. It then executes the request, deserializes the body with
 * Json.NET and checks Operation.Result.Status for "Success" before reading Operation.Details.
 * Failures are logged and never escape as exceptions; server-side errors are also shown to the
 * user, and the method returns null, an empty string or an empty array depending on its return
 * type. The token helpers match saved tokens against the current machine name, so a token stored
 * with a connection can be swapped for one saved for the same user name on this workstation, or a
 * new one can be asked for.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.PasswordManagers;
using Daldevel.RemoteDesktopManager.Kernel;
using Newtonsoft.Json;
using RestSharp;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class PMProManager
    {
        /// <summary>
        /// Re-reads the user settings on every access and returns a new array of the saved tokens
        /// whose Workstation equals Environment.MachineName. Both are upper-cased before comparing,
        /// so "pc01" matches "PC01". The array is empty when none match.
        /// </summary>
        public static PMProToken[] PMProTokensForCurrentWorkstation
        {
            get
            {
                List<PMProToken> pmProTokens = new List<PMProToken>();
                foreach (PMProToken pmProToken in DataSourceManager.UserSettings.PMProTokenArray)
                {
                    if (pmProToken.Workstation.ToUpper() == Environment.MachineName.ToUpper())
                    {
                        pmProTokens.Add(pmProToken);
                    }
                }
                return pmProTokens.ToArray();
            }
        }
        
        /// <summary>
        /// Prompts for a fresh token for this machine, prefilling the user name that the given
        /// token was saved under (empty if unknown) and leaving Token blank for the user to enter.
        /// Returns null when the editor returns null. Otherwise the entry is appended to the
        /// settings and saved before its token is returned, so later reads of
        /// PMProTokensForCurrentWorkstation include it.
        /// </summary>
        public static string AskForNewAuthToken(string authToken)
        { 
            var pmProToken = new PMProToken();
            pmProToken.UserName = GetSavedUsernameForToken(authToken);
            pmProToken.Workstation = Environment.MachineName;
            pmProToken.Token = string.Empty;

            // The editor returns an object that replaces the one passed in, so the result is
            // reassigned; null means there is nothing to store.
            pmProToken = UIService.ShowPMProAccountEditor(null, pmProToken, false, true);

            if (pmProToken == null)
            {
                return null;
            }

            DataSourceManager.UserSettings.PMProTokenList.Add(pmProToken);
            DataSourceManager.SaveUserSettings();

            return pmProToken.Token;
        }

        /// <summary>
        /// Fetches one account's details for a resource. Returns null on a transport error, on a
        /// body without an Operation, on a status other than "Success" (its message is also shown
        /// to the user) and on any exception, such as JSON that cannot be parsed. Otherwise returns
        /// Operation.Details as given.
        /// </summary>
        public static PMProResourceAccountDetail GetAccountDetails(string host, int port, string resourceID, string accountID, string authToken)
        {
            try
            {
                // AddPortToHost combines host and port into the client's base URL; the request
                // builder supplies only the path and query.
                IRestClient pmProRestClient = new RestClient(BusinessHelper.AddPortToHost(host, port));
                var restRequest = GetResourceAccountDetailsRequest(resourceID, accountID, authToken);
                var response = pmProRestClient.Execute(restRequest);

                // ErrorException is set for transport-level failures; these are only logged, not
                // shown to the user.
                if (response.ErrorException != null)
                {
                  LogManager.LogSilentError(response.ErrorException);
                  return null;
                }
            
                var pmProResourceAccountDetails = JsonConvert.DeserializeObject<PMProResourceAccountDetailsResponse>(response.Content);
                // A body that parses but has no Operation is a silent failure, with nothing
                // logged.
                if (pmProResourceAccountDetails.Operation == null)
                {
                    return null;
                }

                // Status is compared case-sensitively with the exact string "Success".
                if (pmProResourceAccountDetails.Operation.Result.Status != "Success")
                {
                    LogManager.LogSilentError(pmProResourceAccountDetails.Operation.Result.Message);
                    UIService.ShowErrorMessage(pmProResourceAccountDetails.Operation.Result.Message);
                    return null;
                }

                return pmProResourceAccountDetails.Operation.Details;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }

            return null;
        }
        
        /// <summary>
        /// Resolves connection.PMProAccountID to a display name by listing every account of
        /// connection.PMProResourceID and returning the first whose AccountID is equal (ordinal
        /// comparison). Returns an empty string, not null, when the list cannot be fetched or no
        /// account matches.
        /// </summary>
        public static string GetAccountName(CredentialsConnection connection)
        {
            try
            {
                IRestClient pmProRestClient = new RestClient(BusinessHelper.AddPortToHost(connection.PMProWebUrl, connection.PMProPort));
                var restRequest = GetResourceAccountListRequest(connection.PMProResourceID, connection.PMProAuthToken);
                var response = pmProRestClient.Execute(restRequest);

                if (response.ErrorException != null)
                {
                    LogManager.LogSilentError(response.ErrorException);
                    return string.Empty;
                }

                var pmProResourceAccounts = JsonConvert.DeserializeObject<PMProResourceAccountListResponse>(response.Content);
                if (pmProResourceAccounts.Operation == null)
                {
                    return string.Empty;
                }

                if (pmProResourceAccounts.Operation.Result.Status != "Success")
                {
                    LogManager.LogSilentError(pmProResourceAccounts.Operation.Result.Message);
                    UIService.ShowErrorMessage(pmProResourceAccounts.Operation.Result.Message);
                    return string.Empty;
                }

                if (pmProResourceAccounts.Operation.Details == null)
                {
                    return string.Empty;
                }

                foreach (PMProAccount pmProAccount in pmProResourceAccounts.Operation.Details.Accounts)
                {
                    if (connection.PMProAccountID == pmProAccount.AccountID)
                    {
                        return pmProAccount.AccountName;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
            return string.Empty;
        }
        
        /// <summary>
        /// A null connection yields null here, while the string overload returns an empty array on
        /// failure, so callers must handle both results.
        /// </summary>
        public static KeyValuePair<string, string>[] GetAccounts(CredentialsConnection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // The host passed on already carries the port, which is why the other overload uses
            // its host argument unchanged.
            return GetAccounts(BusinessHelper.AddPortToHost(connection.PMProWebUrl, connection.PMProPort), connection.PMProResourceID, connection.PMProAuthToken);
        }
        
        /// <summary>
        /// Lists every account of a resource as pairs of AccountID (key) and AccountName (value),
        /// in the order the server sends them. host must already include any port. Failures return
        /// an empty array. If an exception occurs partway through the loop, the accounts added
        /// before it are still returned.
        /// </summary>
        public static KeyValuePair<string, string>[] GetAccounts(string host, string resourceID, string authToken)
        {
            List<KeyValuePair<string, string>> returnAccountArray = new List<KeyValuePair<string, string>>();
            try
            {
                IRestClient pmProRestClient = new RestClient(host);
                var restRequest = GetResourceAccountListRequest(resourceID, authToken);
                var response = pmProRestClient.Execute(restRequest);

                if (response.ErrorException != null)
                {
                    LogManager.LogSilentError(response.ErrorException);
                    return returnAccountArray.ToArray();
                }

                var pmProResourceAccounts = JsonConvert.DeserializeObject<PMProResourceAccountListResponse>(response.Content);
                if (pmProResourceAccounts.Operation == null)
                {
                    return returnAccountArray.ToArray();
                }

                if (pmProResourceAccounts.Operation.Result.Status != "Success")
                {
                    LogManager.LogSilentError(pmProResourceAccounts.Operation.Result.Message);
                    UIService.ShowErrorMessage(pmProResourceAccounts.Operation.Result.Message);
                    return returnAccountArray.ToArray();
                }

                if (pmProResourceAccounts.Operation.Details == null)
                {
                    return returnAccountArray.ToArray();
                }

                foreach (PMProAccount pmProAccount in pmProResourceAccounts.Operation.Details.Accounts)
                {
                    returnAccountArray.Add(new KeyValuePair<string, string>(pmProAccount.AccountID, pmProAccount.AccountName));
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
            return returnAccountArray.ToArray();
        }

        /// <summary>
        /// Builds the token list for the combo in a fixed order: first the saved entry whose Token
        /// equals savedToken exactly, then entries for this workstation, then every other saved
        /// entry. Only the first entry per UserName is kept. For example, take saved T1 for "bob"
        /// on another machine, and T2 for "bob" and T3 for "ann" on this one. Calling with "T1"
        /// gives T1 then T3; T2 is dropped because "bob" is already present.
        /// </summary>
        public static PMProToken[] GetPMProTokenComboArray(string savedToken)
        {
            List<PMProToken> tokens = new List<PMProToken>();
            
            //To show in the combo the saved token value.
            foreach (PMProToken savedPMProToken in DataSourceManager.UserSettings.PMProTokenArray)
            {
                if (savedPMProToken.Token == savedToken)
                {
                    tokens.Add(savedPMProToken);
                    // Only the first entry with that token is taken.
                    break;
                }
            }
            
            //Valid token for current workstation
            AddRangePMProUsers(tokens, PMProManager.PMProTokensForCurrentWorkstation);

            //All the other token
            AddRangePMProUsers(tokens, DataSourceManager.UserSettings.PMProTokenArray);

            return tokens.ToArray();
        }

        /// <summary>
        /// Retrieves the account password through GetPasswordRequest using the connection's
        /// resource, account and token. Like GetAccountDetails, it returns null on every failure
        /// path and shows server-side error messages to the user.
        /// </summary>
        public static string GetPassword(CredentialsConnection connection)
        {
            try
            {
                IRestClient pmProRestClient = new RestClient(BusinessHelper.AddPortToHost(connection.PMProWebUrl, connection.PMProPort));
                var restRequest = GetPasswordRequest(connection.PMProResourceID, connection.PMProAccountID, connection.PMProAuthToken);
                var response = pmProRestClient.Execute(restRequest);

                if (response.ErrorException != null)
                {
                    LogManager.LogSilentError(response.ErrorException);
                    return null;
                }

                var pmProPassword = JsonConvert.DeserializeObject<PMProPasswordResponse>(response.Content);
                if (pmProPassword.Operation == null)
                {
                    return null;
                }

                if (pmProPassword.Operation.Result.Status != "Success")
                {
                    LogManager.LogSilentError(pmProPassword.Operation.Result.Message);
                    UIService.ShowErrorMessage(pmProPassword.Operation.Result.Message);
                    return null;
                }

                return pmProPassword.Operation.Details.Password;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
            return null;
        }

        /// <summary>
        /// Builds the GET for the password endpoint. RestSharp replaces each {name} in the resource
        /// template with the UrlSegment parameter of that name, so the auth token ends up in the
        /// AUTHTOKEN query string of the path.
        /// </summary>
        public static RestRequest GetPasswordRequest(string resourceID, string accountID, string authToken)
        {
            var restRequest = new RestRequest(Method.GET);
            restRequest.Resource = "/restapi/json/v1/resources/{resourceID}/accounts/{accountID}/password?AUTHTOKEN={authToken}";
            restRequest.AddParameter("resourceID", resourceID, ParameterType.UrlSegment);
            restRequest.AddParameter("accountID", accountID, ParameterType.UrlSegment);
            restRequest.AddParameter("authToken", authToken, ParameterType.UrlSegment);
            restRequest.AddParameter("reason", ApplicationService.ApplicationName, ParameterType.UrlSegment);
            return restRequest;
        }

        /// <summary>
        /// Same pattern as GetPasswordRequest, for the account details endpoint used by
        /// GetAccountDetails.
        /// </summary>
        public static RestRequest GetResourceAccountDetailsRequest(string resourceID, string accountID, string authToken)
        {
            var restRequest = new RestRequest(Method.GET);
            restRequest.Resource = "/restapi/json/v1/resources/{resourceID}/accounts/{accountID}?AUTHTOKEN={authToken}";
            restRequest.AddParameter("resourceID", resourceID, ParameterType.UrlSegment);
            restRequest.AddParameter("accountID", accountID, ParameterType.UrlSegment);
            restRequest.AddParameter("authToken", authToken, ParameterType.UrlSegment);
            return restRequest;
        }

        /// <summary>
        /// Lists the accounts of one resource; shared by GetAccountName and GetAccounts.
        /// </summary>
        public static RestRequest GetResourceAccountListRequest(string resourceID, string authToken)
        {
            var restRequest = new RestRequest(Method.GET);
            restRequest.Resource = "/restapi/json/v1/resources/{resourceID}/accounts?AUTHTOKEN={authToken}";
            restRequest.AddParameter("resourceID", resourceID, ParameterType.UrlSegment);
            restRequest.AddParameter("authToken", authToken, ParameterType.UrlSegment);
            return restRequest;
        }

        /// <summary>
        /// Finds connection.PMProResourceID in the full resource list and formats it as "Name
        /// (Description)", or as just the name when the description is null or empty. For example,
        /// name "SRV01" with description "Web" gives "SRV01 (Web)". Returns an empty string when
        /// the resource is not found or on any failure.
        /// </summary>
        public static string GetResourceName(CredentialsConnection connection)
        {
            try
            {
                IRestClient pmProRestClient = new RestClient(BusinessHelper.AddPortToHost(connection.PMProWebUrl, connection.PMProPort));
                var restRequest = GetResourcesRequest(connection.PMProAuthToken);
                var response = pmProRestClient.Execute(restRequest);

                if (response.ErrorException != null)
                {
                    LogManager.LogSilentError(response.ErrorException);
                    return string.Empty;
                }

                var pmProResources = JsonConvert.DeserializeObject<PMProResourcesResponse>(response.Content);
                if (pmProResources.Operation == null)
                {
                    return string.Empty;
                }

                if (pmProResources.Operation.Result.Status != "Success")
                {
                    LogManager.LogSilentError(pmProResources.Operation.Result.Message);
                    UIService.ShowErrorMessage(pmProResources.Operation.Result.Message);
                    return string.Empty;
                }

                if (pmProResources.Operation.Details == null)
                {
                    return string.Empty;
                }

                foreach (PMProResourcesDetail pmProResource in pmProResources.Operation.Details)
                {
                    if (connection.PMProResourceID == pmProResource.ResourceID)
                    {
                        return string.IsNullOrEmpty(pmProResource.ResourceDescription) ? pmProResource.ResourceName : pmProResource.ResourceName + " (" + pmProResource.ResourceDescription + ")";
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns every resource as its ResourceID paired with the same display text that
        /// GetResourceName builds. host must already include the port. Failures give an empty
        /// array, or the pairs built before an exception.
        /// </summary>
        public static KeyValuePair<string, string>[] GetResources(string host, string authToken)
        {
            List<KeyValuePair<string, string>> returnResourcesArray = new List<KeyValuePair<string, string>>();
            try
            {
                IRestClient pmProRestClient = new RestClient(host);
                var restRequest = GetResourcesRequest(authToken);
                var response = pmProRestClient.Execute(restRequest);

                if (response.ErrorException != null)
                {
                    LogManager.LogSilentError(response.ErrorException);
                    return returnResourcesArray.ToArray();
                }

                var pmProResources = JsonConvert.DeserializeObject<PMProResourcesResponse>(response.Content);
                if (pmProResources.Operation == null)
                {
                    return returnResourcesArray.ToArray();
                }

                if (pmProResources.Operation.Result.Status != "Success")
                {
                    LogManager.LogSilentError(pmProResources.Operation.Result.Message);
                    UIService.ShowErrorMessage(pmProResources.Operation.Result.Message);
                    return returnResourcesArray.ToArray();
                }

                if (pmProResources.Operation.Details == null)
                {
                    return returnResourcesArray.ToArray();
                }

                foreach (PMProResourcesDetail pmProResource in pmProResources.Operation.Details)
                {
                    string ressourceName = string.IsNullOrEmpty(pmProResource.ResourceDescription) ? pmProResource.ResourceName : pmProResource.ResourceName + " (" + pmProResource.ResourceDescription + ")";
                    returnResourcesArray.Add(new KeyValuePair<string, string>(pmProResource.ResourceID, ressourceName));
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
            return returnResourcesArray.ToArray();
        }

        /// <summary>
        /// Requests the full resource list; only the auth token is substituted into the template.
        /// </summary>
        public static RestRequest GetResourcesRequest(string authToken)
        {
            var restRequest = new RestRequest(Method.GET);
            restRequest.Resource = "/restapi/json/v1/resources?AUTHTOKEN={authToken}";
            restRequest.AddParameter("authToken", authToken, ParameterType.UrlSegment);
            return restRequest;
        }

        /// <summary>
        /// Returns the UserName of the first saved entry whose token equals token ignoring case, or
        /// an empty string if none matches. token must not be null, since it is upper-cased.
        /// </summary>
        public static string GetSavedUsernameForToken(string token)
        {
            foreach (PMProToken savedPMProToken in DataSourceManager.UserSettings.PMProTokenArray)
            {
                if (savedPMProToken.Token.ToUpper() == token.ToUpper())
                {
                    return savedPMProToken.UserName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses the same case-insensitive search as GetSavedUsernameForToken but reports only
        /// whether a match exists.
        /// </summary>
        public static bool IsAuthTokenAlreadyInSettings(string token)
        {
            foreach (PMProToken savedPMProToken in DataSourceManager.UserSettings.PMProTokenArray)
            {
                if (savedPMProToken.Token.ToUpper() == token.ToUpper())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a token stored with a connection to one usable on this workstation, in this order.
        /// Null or empty gives null. A token already saved for this machine is returned as is.
        /// Otherwise the user name saved with the token is looked up, and the first token for that
        /// user on this machine (names compared ignoring case) is returned. If there is no such
        /// token, the user is asked for a new one.
        /// </summary>
        public static string ResolveLocalToken(string storedToken)
        {
            if (string.IsNullOrEmpty(storedToken))
            { 
                return null;
            }
            //Check if the stored token is valid for the logged user.
            foreach (PMProToken pmProToken in PMProTokensForCurrentWorkstation)
            {
                if (pmProToken.Token.ToUpper() == storedToken.ToUpper())
                {
                    return storedToken;
                }
            }
            
            // Stays empty both when the token is not in settings and when its entry has an empty
            // UserName; both cases show the error below and return null.
            string storedUserName = string.Empty;
            //Search connection saved token in user settings to get the user name
            foreach (PMProToken userToken in DataSourceManager.UserSettings.PMProTokenArray)
            {
                if (userToken.Token.ToUpper() == storedToken.ToUpper())
                {
                    storedUserName = userToken.UserName;
                    break;
                }
            }
            
            //If the user name is not found no settings.
            if (string.IsNullOrEmpty(storedUserName))
            {
                UIService.ShowErrorMessage("This user no longuer exists in My Account settings");
                return null;
            }
            
            //Find a matching User name with the valid token
            foreach (PMProToken pmProToken in PMProTokensForCurrentWorkstation)
            {
                if (pmProToken.UserName.ToUpper() == storedUserName.ToUpper())
                {
                    return pmProToken.Token;
                }
            }

            // Returns null if the user cancels the editor; otherwise AskForNewAuthToken has
            // already saved the new token to settings.
            return AskForNewAuthToken(storedToken);
        }

        /// <summary>
        /// Appends each token whose UserName is not yet in availableUsers, comparing user names
        /// exactly (case-sensitive). Each added token is checked against the later ones, so
        /// duplicates within tokens are dropped too, and entries already in the collection always
        /// take precedence.
        /// </summary>
        private static void AddRangePMProUsers(ICollection<PMProToken> availableUsers, IEnumerable<PMProToken> tokens)
        {
            //Add only if not exist
            foreach (PMProToken pmProToken in tokens)
            {
                bool userNameExist = false;

                foreach (PMProToken availableUser in availableUsers)
                {
                    if (pmProToken.UserName == availableUser.UserName)
                    {
                        userNameExist = true;
                        break;
                    }
                }
                if (!userNameExist)
                {
                    availableUsers.Add(pmProToken);
                }
               
            }
        }
    }
}
