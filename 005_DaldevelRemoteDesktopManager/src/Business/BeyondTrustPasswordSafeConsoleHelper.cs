/*
 * Wraps a password vault's v3 REST API in static methods that sign in, list managed accounts,
 * create and release access requests, open sessions and fetch credentials. Each call builds an
 * HttpWebRequest against the host's API path, adds the same Authorization header through
 * SetRequestDefaultHeader and attaches one shared static CookieContainer. Login replaces that
 * container, so it is expected to run before the other calls, which then carry its session cookie.
 * GetManagedAccounts refreshes three static caches (managed systems, platforms, requests) and then
 * joins their data into each account. GetLatestRequest and GetRequest only read the request cache
 * and make no network call.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Holds no instance state: every field below is static, so all callers in the process share
    /// the caches and the cookie session, whatever host or credential they pass.
    /// </summary>
    public static class BeyondTrustPasswordSafeConsoleHelper
    {
        // https://www.beyondtrust.com/docs/beyondinsight-password-safe/ps/api/introduction.htm
        public static readonly string UserAgent = $"{"Beyond trust password safe"} {"Assembly"} (.NET {Environment.Version.ToString(4)}; {Environment.OSVersion.VersionString})";

        #region BeyondTrust Password Safe API
        /// <summary>
        /// Appended to the configured host by BaseUrl; every endpoint constant below is relative to
        /// this path and joined to the resulting URI with a "/".
        /// </summary>
        private const string API_PATH = "eEye.RetinaCS.Server/api/public/v3";
        private const string DEBUG_HEADER = "BeyondTrust PasswordSafe: ";
        /// <summary>
        /// Templates with {0} are filled through String.Format with a request id, so request 42
        /// gives "Credentials/42".
        /// </summary>
        private const string GET_CREDENTIAL_PASSWORD = "Credentials/{0}";
        /// <summary>
        /// The same relative path serves two verbs: RefreshRequests sends a GET to list requests
        /// and CreateRequest sends a POST to it.
        /// </summary>
        private const string GET_GET_REQUEST = "Requests";
        private const string GET_MANAGED_ACCOUNTS = "ManagedAccounts";
        private const string GET_MANAGED_SYSTEMS = "ManagedSystems";
        private const string GET_PLATFORMS = "Platforms";
        private const string POST_CREATE_REQUEST = "Requests";
        /// <summary>
        /// Filled by CreateSession, so request 42 becomes "Requests/42/Sessions".
        /// </summary>
        private const string POST_CREATE_SESSION = "Requests/{0}/Sessions";
        private const string POST_SIGN_APPIN = "Auth/SignAppin";
        private const string POST_SIGN_OUT = "Auth/SignOut";
        /// <summary>
        /// Filled by ReleaseRequest and sent as a PUT.
        /// </summary>
        private const string PUT_RELEASE_REQUEST = "Requests/Release/{0}";
        #endregion

        /// <summary>
        /// One cache entry per managed system; Port is kept as text and converted to a number only
        /// when GetManagedSystemPort finds a match.
        /// </summary>
        public class BeyondTrustPasswordSafeConsoleManagedSystem
        {
            public string Port { get; set; }
            public string SystemID { get; set; }
        }

        /// <summary>
        /// One cache entry per platform; GetManagedAccounts copies Name and DefaultSessionType into
        /// each account whose PlatformID matches ID.
        /// </summary>
        public class BeyondTrustPasswordSafeConsolePlatform
        {
            public string DefaultSessionType { get; set; }
            public string ID { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Filled only by RefreshManagedSystems and read by GetManagedSystemPort; it is emptied and
        /// refilled as a whole rather than merged.
        /// </summary>
        private static readonly List<BeyondTrustPasswordSafeConsoleManagedSystem> managedSystemsCache = new List<BeyondTrustPasswordSafeConsoleManagedSystem>();
        /// <summary>
        /// Filled only by RefreshPlatforms and read by GetPlatform.
        /// </summary>
        private static readonly List<BeyondTrustPasswordSafeConsolePlatform> platformsCache = new List<BeyondTrustPasswordSafeConsolePlatform>();
        /// <summary>
        /// Filled only by RefreshRequests; GetLatestRequest and GetRequest read a snapshot of it
        /// through ToArray.
        /// </summary>
        private static readonly List<BeyondTrustPasswordSafeConsoleRequest> requestsCache = new List<BeyondTrustPasswordSafeConsoleRequest>();
        /// <summary>
        /// Not readonly because Login swaps in a fresh container; every request sets this field, so
        /// cookies set by the sign-in response go out on all later calls until the next Login.
        /// </summary>
        private static CookieContainer cookieContainer = new CookieContainer();

        /// <summary>
        /// Posts a new access request and returns the response body as raw text for the caller to
        /// parse; it returns null when the credential is null, the host does not form a URI, the
        /// stream is missing or any exception occurs.
        /// </summary>
        public static string CreateRequest(BeyondTrustPasswordSafeConsoleAPICredential credential, string systemId, string accountId, string durationMinutes, string reason, string ticketType)
        {
            if (credential == null) return null;

            // The log text lists host, user, domain and the request values but leaves out the
            // password and API key.
            var parameters = "host:" + credential.Host + "\r\n\tusername:" + credential.Username + "\r\n\tdomain:" + credential.Domain
                             + "\r\n\tsystemId:" + systemId + "\r\n\taccountId:" + accountId + "\r\n\tdurationMinutes:" + durationMinutes
                             + "\r\n\treason:" + reason + "\r\n\tticketType:" + ticketType + "\r\n\t";

            LogManager.LogDebug($"{DEBUG_HEADER}{"CreateRequest entered with parameters \r\n\t"}{parameters}");

            // GetUri logs and returns null for a malformed URL, so a bad host ends the call before
            // any network traffic.
            var baseUri = GetUri(BaseUrl(credential.Host));
            if (baseUri == null) return null;

            var request = (HttpWebRequest)WebRequest.Create($"{baseUri}/{POST_CREATE_REQUEST}");
            SetRequestDefaultHeader(request, credential);

            request.Method = WebRequestMethods.Http.Post;
            // Every value is a string, so the JSON carries strings even for numbers, for example
            // "DurationMinutes": "60".
            var body = new JObject();
            body["SystemID"] = systemId;
            body["AccountID"] = accountId;
            body["DurationMinutes"] = durationMinutes;
            body["Reason"] = reason;
            body["AccessType"] = ticketType;
            
            // ContentLength must equal the number of UTF-8 bytes written below, not the character
            // count, or the request stream rejects the write.
            var byteArray = Encoding.UTF8.GetBytes(body.ToString());
            request.ContentLength = byteArray.Length;
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                using (var dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }

                LogManager.LogDebug($"{DEBUG_HEADER}{"CreateRequest: Getting response"}");
                // GetResponse throws WebException for error status codes, so the Created check
                // only reacts to other success codes such as 200; in that case the error is shown
                // but the body is still read and returned.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogManager.LogDebug($"{DEBUG_HEADER}{"CreateRequest: Status code is " + response.StatusCode}");
                    if (response.StatusCode != HttpStatusCode.Created)
                    {
                        UIService.ShowErrorMessage(String.Format(MsgResources.CreateRequestFailedX, response.StatusCode), false);
                    }

                    LogManager.LogDebug($"{DEBUG_HEADER}{"CreateRequest: Getting response stream"}");
                    // The response stream is fetched again on the next step; this check only
                    // guards against a missing body.
                    if (response.GetResponseStream() == null)
                    {
                        LogManager.LogDebug($"{DEBUG_HEADER}{"CreateRequest: Stream is null, returning"}");
                        return null;
                    }

                    using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        LogManager.LogDebug($"{DEBUG_HEADER}{"CreateRequest: Returning stream result"}");
                        // The body is returned unparsed; callers get the server's text as is.
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (WebException ex)
            {
                // Error responses land here; the body of the error response, if any, decides
                // whether a conflict message is shown, and the method then falls through to return
                // null.
                LogManager.LogDebug($"{DEBUG_HEADER}{"CreateRequest: WebException caught"}");
                LogManager.LogSilentError(ex);

                // Check if it's a 409
                using (var data = ex.Response?.GetResponseStream())
                {
                    // ex.Response is null when no HTTP response arrived, for example on a
                    // connection failure, so the null-conditional yields null and nothing is read.
                    if (data != null)
                    {
                        using (var reader = new System.IO.StreamReader(data))
                        {
                            string text = reader.ReadToEnd();
                            // Matches "409" anywhere in the error body, not only as a status
                            // field; any other body is logged as an error but shows no message to
                            // the user.
                            if (text.Contains("409"))
                            {
                                // 409 conflict
                                LogManager.LogDebug($"{DEBUG_HEADER}{"CreateSession: Error is 409, conflict"}");
                                UIService.ShowErrorMessage(MsgResources.ConflictAnotherUserMightAlreadyHaveBeenGrantedAccessToThisAccountPleaseContactYourAdministrator, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as a write error on the request stream, is logged
                // without a message and ends with null.
                LogManager.LogDebug($"{DEBUG_HEADER}{"CreateRequest: Exception caught"}");
                LogManager.LogSilentError(ex);
            }

            LogManager.LogDebug($"{DEBUG_HEADER}{"CreateRequest: Returning null"}");
            return null;
        }

        /// <summary>
        /// Opens a session for an approved request and always returns a session object, except on
        /// null credential, bad host or missing stream; its Status tells the outcome: NotRequested
        /// on unknown failure, Approved on success, PendingApproval or Locked from the error body.
        /// </summary>
        public static BeyondTrustPasswordSafeConsoleSession CreateSession(BeyondTrustPasswordSafeConsoleAPICredential credential, string requestId, string sessionType)
        {
            if (credential == null) return null;

            var parameters = "host:" + credential.Host + "\r\n\tusername:" + credential.Username + "\r\n\tdomain:" + credential.Domain
                             + "\r\n\trequestId:" + requestId + "\r\n\tsessionType:" + sessionType;

            LogManager.LogDebug($"{DEBUG_HEADER}{"CreateRequest entered with parameters \r\n\t"}{parameters}");

            var baseUri = GetUri(BaseUrl(credential.Host));
            if (baseUri == null) return null;

            // Created before the try block so that the catch blocks can set its status and the
            // final return still hands it back.
            var session = new BeyondTrustPasswordSafeConsoleSession();
            session.Status = BeyondTrustPasswordSafeConsoleRequestStatus.NotRequested;

            // The request id goes into the path, not the body, for example "Requests/42/Sessions";
            // only the session type travels in the JSON body.
            var path = String.Format(POST_CREATE_SESSION, requestId);
            var request = (HttpWebRequest)WebRequest.Create($"{baseUri}/{path}");
            SetRequestDefaultHeader(request, credential);

            request.Method = WebRequestMethods.Http.Post;
            var body = new JObject();
            body["SessionType"] = sessionType;

            var byteArray = Encoding.UTF8.GetBytes(body.ToString());
            request.ContentLength = byteArray.Length;
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                using (var dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }

                LogManager.LogDebug($"{DEBUG_HEADER}{"CreateSession: Getting response"}");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogManager.LogDebug($"{DEBUG_HEADER}{"CreateSession: Status code is " + response.StatusCode}");
                    // As in CreateRequest, a non-Created success code only shows a message; the
                    // body is still parsed into a session below.
                    if (response.StatusCode != HttpStatusCode.Created)
                    {
                        UIService.ShowErrorMessage(String.Format(MsgResources.CreateSessionFailedX, response.StatusCode), false);
                    }

                    LogManager.LogDebug($"{DEBUG_HEADER}{"CreateSession: Getting response stream"}");
                    if (response.GetResponseStream() == null)
                    {
                        LogManager.LogDebug($"{DEBUG_HEADER}{"CreateSession: Stream is null, returning"}");
                        return null;
                    }

                    using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        LogManager.LogDebug($"{DEBUG_HEADER}{"CreateSession: Building session object"}");
                        // A body that is not a JSON object makes Parse throw; the generic catch
                        // then returns the session still marked NotRequested.
                        var json = JObject.Parse(reader.ReadToEnd());

                        // ID, Ticket, Host and Port are read without a presence check; the three
                        // fields after them are optional and keep their defaults when absent.
                        session.ID = (string)json["ID"];
                        session.Ticket = (string)json["Ticket"];
                        session.Host = (string)json["Host"];
                        session.Port = json["Port"].Value<int>();

                        if (json["TicketAtHost"] != null)
                        {
                            session.TicketAtHost = (string)json["TicketAtHost"];
                        }

                        if (json["Link"] != null)
                        {
                            session.Link = (string)json["Link"];
                        }

                        if (json["Command"] != null)
                        {
                            session.Command = (string)json["Command"];
                        }
                        
                        // Approved is set only after every field has been read, so a failure while
                        // reading leaves the status at NotRequested.
                        session.Status = BeyondTrustPasswordSafeConsoleRequestStatus.Approved;

                        LogManager.LogDebug($"{DEBUG_HEADER}{"CreateSession: Returning session"}");
                        return session;
                    }
                }
            }
            catch (WebException ex)
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"CreateSession: WebException caught"}");
                using (var data = ex.Response?.GetResponseStream())
                {
                    if (data != null)
                    {
                        using (var reader = new System.IO.StreamReader(data))
                        {
                            string text = reader.ReadToEnd();
                            // The whole error body must be exactly "4034" to count as pending
                            // approval; a body that only contains it falls to the next checks.
                            if(text == "4034")
                            {
                                // 4034 not approved
                                LogManager.LogDebug($"{DEBUG_HEADER}{"CreateSession: Error is 4034, not approved"}");
                                session.Status = BeyondTrustPasswordSafeConsoleRequestStatus.PendingApproval;
                            }
                            else if(text.ToLowerInvariant().Contains("locked"))
                            {
                                LogManager.LogDebug($"{DEBUG_HEADER}{"CreateSession: Error, session has been locked"}");
                                session.Status = BeyondTrustPasswordSafeConsoleRequestStatus.Locked;
                            }
                            else
                            {
                                // Unrecognised error bodies are only logged, and the status stays
                                // NotRequested.
                                LogManager.LogDebug($"{DEBUG_HEADER}{"CreateSession: " + text}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures other than WebException leave the status at NotRequested as well.
                LogManager.LogDebug($"{DEBUG_HEADER}{"CreateSession: Exception caught"}");
                LogManager.LogSilentError(ex);
            }

            LogManager.LogDebug($"{DEBUG_HEADER}{"CreateSession: Returning session"}");
            // Reached after any caught exception; the caller tells the cases apart by Status, not
            // by null.
            return session;
        }

        /// <summary>
        /// Fetches the secret for a request id and wraps it with a status: Approved with the text
        /// on success, PendingApproval when the error body is exactly "4034", otherwise
        /// NotRequested; null only on null credential, bad host, a non-OK success code or a missing
        /// stream.
        /// </summary>
        public static BeyondTrustPasswordSafeConsoleCredential GetCredential(BeyondTrustPasswordSafeConsoleAPICredential credential, string requestId)
        {
            if (credential == null) return null;

            var parameters = "host:" + credential.Host + "\r\n\tusername:" + credential.Username + "\r\n\tdomain:" + credential.Domain + "\r\n\trequestId:" + requestId;

            LogManager.LogDebug($"{DEBUG_HEADER}{"GetCredential entered with parameters \r\n\t"}{parameters}");

            var baseUri = GetUri(BaseUrl(credential.Host));
            if (baseUri == null) return null;

            // Created before the request so the catch block can change its status and the final
            // return can still deliver it.
            var cred = new BeyondTrustPasswordSafeConsoleCredential();
            cred.Status = BeyondTrustPasswordSafeConsoleRequestStatus.NotRequested;

            // The request id forms the path, for example "Credentials/42"; this GET sends no body.
            var path = String.Format(GET_CREDENTIAL_PASSWORD, requestId);
            var request = (HttpWebRequest)WebRequest.Create($"{baseUri}/{path}");
            SetRequestDefaultHeader(request, credential);
            request.Method = WebRequestMethods.Http.Get;
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"GetCredential: Getting response"}");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogManager.LogDebug($"{DEBUG_HEADER}{"GetCredential: Status code is " + response.StatusCode}");
                    // Unlike CreateRequest and CreateSession, a success code other than OK ends
                    // the call with null instead of reading the body.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        UIService.ShowErrorMessage(String.Format(MsgResources.GetCredentialFailedX, response.StatusCode), false);
                        return null;
                    }

                    LogManager.LogDebug($"{DEBUG_HEADER}{"GetCredential: Getting response stream"}");
                    if (response.GetResponseStream() == null)
                    {
                        LogManager.LogDebug($"{DEBUG_HEADER}{"GetCredential: Stream is null, returning"}");
                        return null;
                    }

                    using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        LogManager.LogDebug($"{DEBUG_HEADER}{"GetCredential: Getting reader result, returning result"}");
                        // The body is stored as read, without JSON parsing, so the caller receives
                        // the server's exact text.
                        cred.Credential = reader.ReadToEnd();
                        cred.Status = BeyondTrustPasswordSafeConsoleRequestStatus.Approved;

                        return cred;
                    }
                }
            }
            catch (WebException ex)
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"GetCredential: WebException caught"}");
                using (var data = ex.Response?.GetResponseStream())
                {
                    if (data != null)
                    {
                        using (var reader = new System.IO.StreamReader(data))
                        {
                            // An exact match is needed, as in CreateSession; other error bodies
                            // leave the status at NotRequested.
                            if(reader.ReadToEnd() == "4034")
                            {
                                // 4034 not approved
                                LogManager.LogDebug($"{DEBUG_HEADER}{"GetCredential: Error is 4034, not approved"}");
                                cred.Status = BeyondTrustPasswordSafeConsoleRequestStatus.PendingApproval;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"GetCredential: Exception caught"}");
                LogManager.LogSilentError(ex);
            }

            LogManager.LogDebug($"{DEBUG_HEADER}{"GetCredential: Returning result"}");
            // Reached after any caught exception, with the status set by the catch block or left
            // at NotRequested.
            return cred;
        }

        /// <summary>
        /// Picks, from the request cache only, the request for one system and account pair; it
        /// returns null when the cache is empty or holds no match, so RefreshRequests must have run
        /// first.
        /// </summary>
        public static BeyondTrustPasswordSafeConsoleRequest GetLatestRequest(BeyondTrustPasswordSafeConsoleAPICredential credential, string systemId, string accountId)
        {
            // We don't need credential since we are using the requests cache. Kept for the proto
            var requests = requestsCache.ToArray();

            if (!requests.Any()) return null;

            // Ids are compared with ordinal, case-sensitive string equality, unlike
            // GetManagedSystemPort, which ignores case.
            var accountRequests = requests.Where(
                r => r.SystemId == systemId
                && r.AccountId == accountId
                ).ToArray();

            if (!accountRequests.Any()) return null;

            // OrderByDescending returns the request with the latest
            // RequestReleaseDate. Requests whose date is null sort after all dated ones.
            return accountRequests.OrderByDescending(r => r.RequestReleaseDate).First();
        }

        /// <summary>
        /// Lists managed accounts and enriches each one with platform name, default access type,
        /// port and latest request data taken from the caches that this method refreshes first; it
        /// returns null on any failure, including a single field that cannot be converted.
        /// </summary>
        public static BeyondTrustPasswordSafeConsoleAccount[] GetManagedAccounts(BeyondTrustPasswordSafeConsoleAPICredential credential)
        {
            if (credential == null) return null;

            var parameters = "host:" + credential.Host + "\r\n\tusername:" + credential.Username + "\r\n\tdomain:" + credential.Domain + "\r\n\t";

            LogManager.LogDebug($"{DEBUG_HEADER}{"GetManagedAccounts entered with parameters \r\n\t"}{parameters}");

            var baseUri = GetUri(BaseUrl(credential.Host));
            if (baseUri == null) return null;

            // This GET has no body; the list comes back as a JSON array that is parsed below.
            var request = (HttpWebRequest)WebRequest.Create($"{baseUri}/{GET_MANAGED_ACCOUNTS}");
            SetRequestDefaultHeader(request, credential);

            // List of values that can be retrieved
            // https://www.beyondtrust.com/docs/beyondinsight-password-safe/ps/api/v3_public/managed-accounts-api.htm#ListOfAttributes
            request.Method = WebRequestMethods.Http.Get;
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"GetManagedAccounts: Getting response"}");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogManager.LogDebug($"{DEBUG_HEADER}{"GetManagedAccounts: Status code is " + response.StatusCode}");
                    // A success code other than OK shows a message and returns null before any
                    // cache is refreshed.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        UIService.ShowErrorMessage(String.Format(MsgResources.GetManagedAccountsFailedX, response.StatusCode), false);
                        return null;
                    }

                    LogManager.LogDebug($"{DEBUG_HEADER}{"GetManagedAccounts: Getting response stream"}");
                    if (response.GetResponseStream() == null)
                    {
                        LogManager.LogDebug($"{DEBUG_HEADER}{"GetManagedAccounts: Stream is null, returning"}");
                        return null;
                    }

                    using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        LogManager.LogDebug($"{DEBUG_HEADER}{"GetManagedAccounts: Reading result"}");
                        // The array is parsed before the caches are refreshed, so a body that is
                        // not a JSON array stops the call before those three extra requests.
                        var json = JArray.Parse(reader.ReadToEnd());
                        var accounts = new List<BeyondTrustPasswordSafeConsoleAccount>();
                        
                        // These three refreshes must run before the loop, because GetPlatform,
                        // GetManagedSystemPort and GetLatestRequest read only the caches; a
                        // refresh that fails leaves its cache as it was before.
                        RefreshManagedSystems(credential);
                        RefreshPlatforms(credential);
                        RefreshRequests(credential);

                        LogManager.LogDebug($"{DEBUG_HEADER}{"GetManagedAccounts: Creating ManagedAccount objects"}");
                        // Each array element yields exactly one account, even when it lacks ids.
                        foreach (var value in json)
                        {
                            var acc = new BeyondTrustPasswordSafeConsoleAccount();
                            // Without both SystemId and AccountId an account gets no platform,
                            // port or request data, only the name fields set after this block.
                            if (value["SystemId"] != null && value["AccountId"] != null)
                            {
                                acc.SystemID = (string)value["SystemId"];
                                acc.AccountID = (string)value["AccountId"];

                                // An unknown or missing PlatformID gives a null platform, so
                                // Platform and DefaultAccessType stay null through the
                                // null-conditional reads.
                                var platform = GetPlatform((string)value["PlatformID"]);
                                acc.Platform = platform?.Name;
                                acc.DefaultAccessType = platform?.DefaultSessionType;

                                // Gives -1 when no cached system matches or the cached port is
                                // empty.
                                acc.Port = GetManagedSystemPort(acc.SystemID);

                                // Only the latest request, as chosen by GetLatestRequest, supplies
                                // the request id, status and access type shown for the account.
                                var latestRequest = GetLatestRequest(credential, acc.SystemID, acc.AccountID);
                                if (latestRequest != null)
                                {
                                    acc.RequestId = latestRequest.RequestId;
                                    acc.RequestStatus = latestRequest.Status;
                                    acc.RequestAccessType = latestRequest.AccessType;
                                }
                            }

                            // Each field is copied only when present in the JSON; absent ones keep
                            // the account's default values.
                            if (value["SystemName"] != null) acc.System = (string)value["SystemName"];
                            if (value["DomainName"] != null) acc.Domain = (string)value["DomainName"];
                            if (value["AccountName"] != null) acc.Account = (string)value["AccountName"];
                            // An explicit cast throws when the value cannot be converted, and the
                            // outer catch then discards the whole list and returns null.
                            if (value["IsIsaAccount"] != null) acc.ISA = (bool)value["IsIsaAccount"];
                            if (value["DefaultReleaseDuration"] != null) acc.DefaultReleaseDuration = (int)value["DefaultReleaseDuration"];
                            accounts.Add(acc);
                        }

                        LogManager.LogDebug($"{DEBUG_HEADER}{"GetManagedAccounts: Returning ManagedAccount objects"}");
                        return accounts.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                // This single catch also takes WebException, so an HTTP error only logs and ends
                // in null, with no user message.
                LogManager.LogDebug($"{DEBUG_HEADER}{"GetManagedAccounts: Caught exception"}");
                LogManager.LogSilentError(ex);
            }

            LogManager.LogDebug($"{DEBUG_HEADER}{"GetManagedAccounts: Returning null"}");
            return null;
        }

        /// <summary>
        /// Looks up one request in the cache by id without a network call; RefreshRequests stores
        /// ids as the decimal text of an integer, so "42" matches while "042" does not, and null is
        /// returned when nothing matches.
        /// </summary>
        public static BeyondTrustPasswordSafeConsoleRequest GetRequest(BeyondTrustPasswordSafeConsoleAPICredential credential, string requestId)
        {
            return requestsCache.ToArray().FirstOrDefault(r => r.RequestId.ToString() == requestId);
        }

        /// <summary>
        /// Signs in and starts a new cookie session; nothing is returned, so the outcome shows only
        /// through a message or the log.
        /// </summary>
        public static void Login(BeyondTrustPasswordSafeConsoleAPICredential credential)
        {
            if (credential == null) return;

            var parameters = "host:" + credential.Host + "\r\n\tusername:" + credential.Username + "\r\n\tdomain:" + credential.Domain + "\r\n\t";

            LogManager.LogDebug($"{DEBUG_HEADER}{"Login entered with parameters \r\n\t"}{parameters}");

            var baseUri = GetUri(BaseUrl(credential.Host));
            if (baseUri == null) return;

            // The new container drops cookies from any earlier session; because every method uses
            // this field, all later calls share the session this sign-in creates.
            cookieContainer = new CookieContainer();
            var request = (HttpWebRequest)WebRequest.Create($"{baseUri}/{POST_SIGN_APPIN}");
            SetRequestDefaultHeader(request, credential);

            request.Method = WebRequestMethods.Http.Post;
            // The sign-in post has an empty body, so ContentLength is 0; credentials travel only
            // in the Authorization header.
            var byteArray = Encoding.UTF8.GetBytes(string.Empty);
            request.ContentLength = byteArray.Length;
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"Login: Getting request stream"}");
                using (var dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }

                LogManager.LogDebug($"{DEBUG_HEADER}{"Login: Getting response"}");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogManager.LogDebug($"{DEBUG_HEADER}{"Login: Status code is " + response.StatusCode}");
                    // Only a success code other than OK reaches this check; error codes raise
                    // WebException and are logged by the catch below without a message.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        UIService.ShowErrorMessage(String.Format(MsgResources.LoginFailedX, response.StatusCode), false);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"Login: Exception caught"}");
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Signs out with the current cookie container so the sign-out carries the session cookie;
        /// the container is not reset here, so only a later Login replaces it.
        /// </summary>
        public static void LogOut(BeyondTrustPasswordSafeConsoleAPICredential credential)
        {
            if (credential == null) return;

            var parameters = "host:" + credential.Host + "\r\n\tusername:" + credential.Username + "\r\n\tdomain:" + credential.Domain + "\r\n\t";

            LogManager.LogDebug($"{DEBUG_HEADER}{"LogOut entered with parameters \r\n\t"}{parameters}");

            var baseUri = GetUri(BaseUrl(credential.Host));
            if (baseUri == null) return;
            
            // An empty body is posted, as in Login, with a ContentLength of 0.
            var byteArray = Encoding.UTF8.GetBytes(string.Empty);
            var request = (HttpWebRequest)WebRequest.Create($"{baseUri}/{POST_SIGN_OUT}");
            SetRequestDefaultHeader(request, credential);

            request.Method = WebRequestMethods.Http.Post;
            request.ContentLength = byteArray.Length;
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"LogOut: Getting request stream"}");
                using (var dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }

                LogManager.LogDebug($"{DEBUG_HEADER}{"LogOut: Getting response"}");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogManager.LogDebug($"{DEBUG_HEADER}{"LogOut: Status code is " + response.StatusCode}");
                    // Failures are reported by message or log only; the caller gets no result to
                    // check.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        UIService.ShowErrorMessage(String.Format(MsgResources.LogOutFailedX, response.StatusCode), false);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"LogOut: Exception caught"}");
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Replaces the request cache with the server's current list of requests; nothing changes
        /// in the cache when the call fails.
        /// </summary>
        public static void RefreshRequests(BeyondTrustPasswordSafeConsoleAPICredential credential)
        {
            if (credential == null) return;

            var parameters = "host:" + credential.Host + "\r\n\tusername:" + credential.Username + "\r\n\tdomain:" + credential.Domain + "\r\n\t";

            LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshRequests entered with parameters \r\n\t"}{parameters}");

            var baseUri = GetUri(BaseUrl(credential.Host));
            if (baseUri == null) return;

            var request = (HttpWebRequest)WebRequest.Create($"{baseUri}/{GET_GET_REQUEST}");
            SetRequestDefaultHeader(request, credential);

            request.Method = WebRequestMethods.Http.Get;
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshRequests: Getting response"}");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshRequests: Status code is " + response.StatusCode}");
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        UIService.ShowErrorMessage(String.Format(MsgResources.GetRequestsFailedX, response.StatusCode), false);
                        return;
                    }

                    LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshRequests: Getting response stream"}");
                    if (response.GetResponseStream() == null)
                    {
                        LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshRequests: Response stream is null, returning"}");
                        return;
                    }

                    using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshRequests: Getting reader result"}");
                        // The list is built in a local collection first, so an exception during
                        // parsing or conversion leaves the previous cache untouched.
                        var json = JArray.Parse(reader.ReadToEnd());
                        var requests = new List<BeyondTrustPasswordSafeConsoleRequest>();
                        
                        LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshRequests: Creating request list"}");
                        foreach (var value in json)
                        {
                            var req = new BeyondTrustPasswordSafeConsoleRequest();

                            // Numeric ids are cast to int and stored as text, so a JSON value 42
                            // becomes "42"; GetLatestRequest and GetRequest compare against this
                            // text form.
                            if (value["RequestID"] != null) req.RequestId = ((int)value["RequestID"]).ToString();
                            if (value["SystemID"] != null) req.SystemId = ((int)value["SystemID"]).ToString();
                            if (value["SystemName"] != null) req.SystemName = (string)value["SystemName"];
                            if (value["AccountID"] != null) req.AccountId = ((int)value["AccountID"]).ToString();
                            if (value["AccountName"] != null) req.AccountName = (string)value["AccountName"];
                            if (value["AccountNameFull"] != null) req.AccountNameFull = (string)value["AccountNameFull"];
                            // Date fields are cast to nullable DateTime, so a JSON null stays
                            // null; GetLatestRequest orders by RequestReleaseDate.
                            if (value["RequestReleaseDate"] != null) req.RequestReleaseDate = (DateTime?)value["RequestReleaseDate"];
                            if (value["ApprovedDate"] != null) req.ApprovedDate = (DateTime?)value["ApprovedDate"];
                            if (value["CanceledDate"] != null) req.CanceledDate = (DateTime?)value["CanceledDate"];
                            if (value["ExpiresDate"] != null) req.ExpiresDate = (DateTime?)value["ExpiresDate"];
                            if (value["Reason"] != null) req.Reason = (string)value["Reason"];
                            // Status and AccessType are copied as text and later shown on accounts
                            // through GetManagedAccounts.
                            if (value["Status"] != null) req.Status = (string)value["Status"];
                            if (value["AccessType"] != null) req.AccessType = (string)value["AccessType"];
                            requests.Add(req);
                        }

                        LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshRequests: Adding requests to cache"}");
                        // Clear and AddRange run only after every entry has been built, so the
                        // cache swaps from the old list to the new one in a single step.
                        requestsCache.Clear();
                        requestsCache.AddRange(requests);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshRequests: Exception caught"}");
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Releases a request through a PUT with the reason in the JSON body; success is expected
        /// as 204 No Content.
        /// </summary>
        public static void ReleaseRequest(BeyondTrustPasswordSafeConsoleAPICredential credential, string requestId, string reason)
        {
            if (credential == null) return;

            var parameters = "host:" + credential.Host + "\r\n\tusername:" + credential.Username + "\r\n\tdomain:" + credential.Domain
                             + "\r\n\trequestId:" + requestId + "\r\n\treason:" + reason;

            LogManager.LogDebug($"{DEBUG_HEADER}{"ReleaseRequest entered with parameters \r\n\t"}{parameters}");

            var baseUri = GetUri(BaseUrl(credential.Host));
            if (baseUri == null) return;

            // The id forms the path, for example "Requests/Release/42".
            var path = String.Format(PUT_RELEASE_REQUEST, requestId);
            var request = (HttpWebRequest)WebRequest.Create($"{baseUri}/{path}");
            SetRequestDefaultHeader(request, credential);

            request.Method = WebRequestMethods.Http.Put;
            var body = new JObject();
            body["Reason"] = reason;
            var byteArray = Encoding.UTF8.GetBytes(body.ToString());
            request.ContentLength = byteArray.Length;
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"ReleaseRequest: Getting request stream"}");
                using (var dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }

                LogManager.LogDebug($"{DEBUG_HEADER}{"ReleaseRequest: Getting response"}");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogManager.LogDebug($"{DEBUG_HEADER}{"ReleaseRequest: Status code is " + response.StatusCode}");
                    // A success code other than NoContent, such as 200, only shows a message;
                    // nothing is returned either way.
                    if (response.StatusCode != HttpStatusCode.NoContent)
                    {
                        UIService.ShowErrorMessage(String.Format(MsgResources.ReleaseRequestFailedX, response.StatusCode), false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Error statuses arrive here as WebException and are only logged.
                LogManager.LogDebug($"{DEBUG_HEADER}{"ReleaseRequest: Exception caught"}");
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Joins the host and API_PATH through StringUtils.EnsureTraillingString with "/" so that
        /// one separator sits between them; the result still needs GetUri to check it.
        /// </summary>
        private static string BaseUrl(string host)
        {
            // Host is expected to be the root of the portal e.g. https://instance.beyondtrustcloud.com/
            return StringUtils.EnsureTraillingString(host, "/") + API_PATH;
        }

        /// <summary>
        /// Finds the cached port for a system id, ignoring case; the first match wins, an empty
        /// port or an unknown id gives -1, and systemId must not be null because it is lowercased.
        /// </summary>
        private static int GetManagedSystemPort(string systemId)
        {
            foreach (var system in managedSystemsCache)
            {
                if (system.SystemID.ToLowerInvariant() == systemId.ToLowerInvariant())
                {
                    if (string.IsNullOrEmpty(system.Port)) return -1;
                    // A port text that is not a number makes int.Parse throw, which propagates
                    // into GetManagedAccounts and ends that call with null.
                    return int.Parse(system.Port);
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first cached platform whose ID equals platformId by ordinal comparison, or
        /// null when none matches, including when the cache is empty.
        /// </summary>
        private static BeyondTrustPasswordSafeConsolePlatform GetPlatform(string platformId)
        {
            foreach (var platform in platformsCache)
            {
                if (platform.ID == platformId)
                {
                    return platform;
                }
            }
            return null;
        }

        /// <summary>
        /// Turns the composed URL into a Uri and returns null on any exception; for example a host
        /// written without a scheme gives a relative string, which new Uri rejects.
        /// </summary>
        private static Uri GetUri(string url)
        {
            try
            {
                return new Uri(url);
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e);
                return null;
            }
        }
        
        /// <summary>
        /// Replaces the managed system cache, keeping for each system only its id and port;
        /// GetManagedAccounts calls it before it looks up ports.
        /// </summary>
        private static void RefreshManagedSystems(BeyondTrustPasswordSafeConsoleAPICredential credential)
        {
            if (credential == null) return;

            var parameters = "host:" + credential.Host + "\r\n\tusername:" + credential.Username + "\r\n\tdomain:" + credential.Domain + "\r\n\t";

            LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshManagedSystems entered with parameters \r\n\t"}{parameters}");

            var baseUri = GetUri(BaseUrl(credential.Host));
            if (baseUri == null) return;

            var request = (HttpWebRequest)WebRequest.Create($"{baseUri}/{GET_MANAGED_SYSTEMS}");
            SetRequestDefaultHeader(request, credential);

            // List of values that can be retrieved
            // https://www.beyondtrust.com/docs/beyondinsight-password-safe/ps/api/v3_public/managed-accounts-api.htm#ListOfAttributes
            request.Method = WebRequestMethods.Http.Get;
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshManagedSystems: Getting response"}");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshManagedSystems: Status code is " + response.StatusCode}");
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        UIService.ShowErrorMessage(String.Format(MsgResources.GetManagedSystemsPlatformFailedX, response.StatusCode), false);
                        return;
                    }

                    LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshManagedSystems: Getting response stream"}");
                    if (response.GetResponseStream() == null)
                    {
                        LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshManagedSystems: Stream is null, returning"}");
                        return;
                    }

                    using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshManagedSystems: Getting reader result"}");
                        var json = JArray.Parse(reader.ReadToEnd());
                        
                        // The cache is cleared only after the body has parsed, so an unreadable
                        // response keeps the earlier entries.
                        managedSystemsCache.Clear();
                        
                        LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshManagedSystems: Adding managedsystems to cache"}");
                        foreach (var value in json)
                        {
                            var system = new BeyondTrustPasswordSafeConsoleManagedSystem();
                            // An entry needs both ManagedSystemID and PlatformID to be cached,
                            // though only the id and port are stored.
                            if (value["ManagedSystemID"] != null && value["PlatformID"] != null)
                            {
                                system.SystemID = (string)value["ManagedSystemID"];
                                // The cast to string turns a numeric port such as 3389 into
                                // "3389"; a missing Port becomes null, which GetManagedSystemPort
                                // treats as -1.
                                system.Port = (string)value["Port"];
                                managedSystemsCache.Add(system);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshManagedSystems: Exception caught"}");
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Replaces the platform cache with each platform's id, name and default session type;
        /// GetManagedAccounts calls it before it matches platforms.
        /// </summary>
        private static void RefreshPlatforms(BeyondTrustPasswordSafeConsoleAPICredential credential)
        {
            if (credential == null) return;

            var parameters = "host:" + credential.Host + "\r\n\tusername:" + credential.Username + "\r\n\tdomain:" + credential.Domain + "\r\n\t";

            LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshPlatforms entered with parameters \r\n\t"}{parameters}");
            
            var baseUri = GetUri(BaseUrl(credential.Host));
            if (baseUri == null) return;

            var request = (HttpWebRequest)WebRequest.Create($"{baseUri}/{GET_PLATFORMS}");
            SetRequestDefaultHeader(request, credential);

            // List of values that can be retrieved
            // https://www.beyondtrust.com/docs/beyondinsight-password-safe/ps/api/v3_public/managed-platforms-api.htm#ListOfAttributes
            request.Method = WebRequestMethods.Http.Get;
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshPlatforms: Getting response"}");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshPlatforms: Status code is " + response.StatusCode}");
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        UIService.ShowErrorMessage(String.Format(MsgResources.RefreshPlatformsFailedX, response.StatusCode), false);
                        return;
                    }
                    LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshPlatforms: Getting response stream"}");
                    if (response.GetResponseStream() == null)
                    {
                        LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshPlatforms: Stream is null, returning"}");
                        return;
                    }

                    using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                    {
                        LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshPlatforms: Getting reader result"}");
                        var json = JArray.Parse(reader.ReadToEnd());
                        
                        LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshPlatforms: Clearing platforms cache"}");
                        // As with managed systems, clearing happens after a successful parse, so a
                        // bad body keeps the old platforms.
                        platformsCache.Clear();
                        LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshPlatforms: Filling platforms cache"}");
                        foreach (var platform in json)
                        {
                            // Platforms without an id or a name are skipped; DefaultSessionType
                            // may be missing and is then null.
                            if (platform["PlatformID"] != null && platform["Name"] != null)
                            {
                                var p = new BeyondTrustPasswordSafeConsolePlatform();
                                p.ID = (string)platform["PlatformID"];
                                p.Name = (string)platform["Name"];
                                p.DefaultSessionType = (string)platform["DefaultSessionType"];
                                platformsCache.Add(p);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug($"{DEBUG_HEADER}{"RefreshPlatforms: Exception caught"}");
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Adds the Authorization header that each request carries; with a null credential no
        /// header is added, though every caller has already returned on null.
        /// </summary>
        private static void SetRequestDefaultHeader(HttpWebRequest request, BeyondTrustPasswordSafeConsoleAPICredential credential)
        {
            if (credential == null) return;

            // runas is the bare user name unless a domain is given, so domain "CORP" and user
            // "svc" give "CORP\svc".
            var runas = credential.Username;
            if (!String.IsNullOrEmpty(credential.Domain))
            {
                runas = credential.Domain + "\\" + credential.Username;
            }

            var password = string.Empty;
            if (!String.IsNullOrEmpty(credential.Password))
            {
                // The password block is added only when a password is set, and it carries its own
                // trailing semicolon.
                password = " pwd=[" + credential.Password + "];";
            }

            // With key K, domain "CORP", user "svc" and password "p" the header reads "PS-Auth
            // key=K; runas=CORP\svc; pwd=[p];"; without domain or password it reads "PS-Auth
            // key=K; runas=svc;".
            request.Headers.Add("Authorization", String.Format("PS-Auth key={0}; runas={1};{2}", credential.ApplicationAPIKey, runas, password));
        }
    }
}
