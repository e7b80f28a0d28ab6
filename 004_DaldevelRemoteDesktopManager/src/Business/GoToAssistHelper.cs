/*
 * Talks to a remote support service's REST API through HttpWebRequest: it obtains OAuth2 tokens,
 * lists companies and unattended machines, and creates screen-sharing sessions whose launch URL is
 * opened through Process.Start. GenerateAccessToken first tries a stored refresh token and falls
 * back to an interactive login that yields an authorization code; a returned refresh token is
 * saved per connection through OptionExtension. The nested OAuth2Api builds the token requests and
 * hands them to the single ApiInvoker, which sends them with Basic client credentials. All
 * requests share one static CookieContainer. The two session starters log exceptions instead of
 * throwing them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System.IO;
using static Daldevel.RemoteDesktopManager.Managers.OptionManager;
using Daldevel.Utils;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class GoToAssistHelper
    {

        private const string API_PATH_COMPANIES = "https://api.getgo.com/G2A/rest/v1/companies";
        private const string API_PATH_SESSIONS = "https://api.getgo.com/G2A/rest/v1/sessions";
        private const string APPLICATION_URL = "https://api.getgo.com";
        
        /// <summary>
        /// Sent as client_id in the authorise URL, and joined with CONSUMER_SECRET as HTTP Basic
        /// credentials on every token request.
        /// </summary>
        private const string CONSUMER_KEY = "YOUR_CONSUMER_KEY";
        private const string CONSUMER_SECRET = "YOUR_CONSUMER_SECRET";

        /// <summary>
        /// Both session starters open a file of this name from FileManager.TempDirectory after they
        /// launch the session URL.
        /// </summary>
        private const string EXECUTABLE_NAME = "g2ax_expert_mac_x86.dmg";
        /// <summary>
        /// Returns an access token, or an empty string when every attempt yields null. Example: if
        /// the server rejects a stored refresh token, GetRefreshTokenResponse returns null, so the
        /// login dialog runs and its code is exchanged instead; if that exchange also fails, the
        /// method returns an empty string.
        /// </summary>
        public static string GenerateAccessToken(string userName, string userPassword, string refreshToken = "", Guid connectionID = default(Guid))
        {
            var oauth2Api = new OAuth2Api();
            // Escaped once here and then used as is in both the authorise URL and the token
            // requests, because ApiInvoker.EscapeString leaves strings unchanged.
            var _encodedApplicationUrl = Uri.EscapeDataString(APPLICATION_URL);
            var authoriseUrl = oauth2Api.GetOAuth2AuthorisationUrl(CONSUMER_KEY, _encodedApplicationUrl);

            GoToAssistLoginResponse loginResponse;
            if (string.IsNullOrEmpty(refreshToken))
            {
                // The dialog receives the authorise URL, and its return value is exchanged as the
                // authorization code.
                var code = UIService.ShowGoToAssistLogin(userName, userPassword, true, APPLICATION_URL, authoriseUrl);
                loginResponse = oauth2Api.GetAccessTokenResponse(code, _encodedApplicationUrl);
            }
            else
            {
                loginResponse = oauth2Api.GetRefreshTokenResponse(refreshToken, _encodedApplicationUrl);
                // Null here means the refresh request threw, for instance a WebException for an
                // error status, and ApiInvoker logged it.
                if (loginResponse == null)
                {
                    var code = UIService.ShowGoToAssistLogin(userName, userPassword, true, APPLICATION_URL, authoriseUrl);
                    loginResponse = oauth2Api.GetAccessTokenResponse(code, _encodedApplicationUrl);
                }
            }

            if (loginResponse != null)
            {
                // The refresh token from the reply is saved under connectionID, so it can be
                // passed back as refreshToken on a later call.
                OptionExtension.AddGoToAssistRefreshToken(connectionID, loginResponse.RefreshToken);
                return loginResponse.AccessToken;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns an empty list for a null or empty token without sending a request. Otherwise it
        /// reads the companies array into id and name pairs. A 404 shows a message, any
        /// WebException returns the empty list, and other exceptions, such as a body without
        /// companies, propagate.
        /// </summary>
        public static List<GoToAssistCompany> GetCompanies(string accessToken)
        {
            var companyList = new List<GoToAssistCompany>();
            if (string.IsNullOrEmpty(accessToken))
            {
                return companyList;
            }

            var httpWebRequest = (HttpWebRequest)WebRequest.Create(API_PATH_COMPANIES);
            httpWebRequest.Accept = "application/json";
            httpWebRequest.ContentType = "application/json";

            // The token is the entire Authorization value, with no scheme word in front of it; the
            // machine and session requests send it the same way.
            httpWebRequest.Headers.Add("Authorization", accessToken);
            httpWebRequest.CookieContainer = cookieContainer;
            try
            {
                using (var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    var responseStream = httpResponse.GetResponseStream();
                    if (responseStream != null)
                    {
                        using (var streamReader = new StreamReader(responseStream))
                        {
                            var tokenResponse = JObject.Parse(streamReader.ReadToEnd());
                            foreach (var item in JArray.Parse(tokenResponse["companies"].ToString()))
                            {
                                var goToCompany = new GoToAssistCompany();
                                goToCompany.CompanyId = (item["companyId"]).ToString();
                                goToCompany.CompanyName = (item["companyName"]).ToString();
                                companyList.Add(goToCompany);
                            }
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                var httpResponse = ex.Response as HttpWebResponse;
                if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    UIService.ShowErrorMessage(MsgResources.NoCompaniesFound);
                }
            }
            return companyList; ;
        }

        /// <summary>
        /// Shared by every request this class builds, so cookies from one response go with later
        /// requests. As a static field it is initialized before any static method runs, even though
        /// it is declared after GetCompanies.
        /// </summary>
        static CookieContainer cookieContainer = new CookieContainer();
        
        /// <summary>
        /// Pages recursively: each call fetches one page starting at offset and appends it to the
        /// accumulator. Unless offset plus page size has reached totalNumMachines, it recurses with
        /// the offset advanced by the page size. Example: 120 machines served 50 at a time give
        /// calls at offsets 0, 50 and 100; the last sees 100 + 20 &gt;= 120 and returns.
        /// </summary>
        public static List<GoToAssistMachine> GetUnnatendedMachines(string companyId, string accessToken, int offset = 0, List<GoToAssistMachine> unattendedMachines = null, int totalMachinesRetrieved = 0)
        {
            try
            {
                if (unattendedMachines == null)
                {
                    unattendedMachines = new List<GoToAssistMachine>();
                }

                var httpWebRequest = createMachineGetRequest(companyId, accessToken, offset);
                using (var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    var responseStream = httpResponse.GetResponseStream();
                    if (responseStream != null)
                    {
                        using (var streamReader = new StreamReader(responseStream))
                        {
                            var tokenResponse = JObject.Parse(streamReader.ReadToEnd());
                            var machines = JArray.Parse(tokenResponse["machines"].ToString());
                            var totalNumberOfMachines = JToken.Parse(tokenResponse["totalNumMachines"].ToString()).ToObject<int>();
                       
                            // Concat builds a new list instead of adding to the one passed in, so
                            // the result has to be taken from the return value.
                            unattendedMachines = unattendedMachines.Concat(machines.Select(x =>
                                 new GoToAssistMachine
                                 {
                                     MachineName = (string)x["machineName"],
                                     MachineUuid = (string)x["machineUuid"],
                                     MachineStatus = (string)x["machineStatus"]                                    
                                 }
                            )).ToList();

                            if (offset + machines.Count >= totalNumberOfMachines)
                            {
                                return unattendedMachines;
                            }

                            //new offset by total number of machines retrieved
                            unattendedMachines = GetUnnatendedMachines(companyId, accessToken, offset + machines.Count, unattendedMachines);
                        }
                    }
                }
            }

            catch (WebException ex)
            {
                // A 404 shows a message. A WebException on a later page is caught by that nested
                // call, which returns the pages gathered before it, so earlier pages are kept.
                var httpResponse = ex.Response as HttpWebResponse;
                if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    UIService.ShowErrorMessage(MsgResources.NoMachinesFound);
                }
            }
            return unattendedMachines;
        }

        static void runURL(string url)
        {
            Process.Start(url);
        }

        /// <summary>
        /// Gets a token, then for UnAttendedSession POSTs a session with an empty machine id. In
        /// the other mode it lets the user pick a machine of companyId and POSTs a session for it,
        /// doing nothing when none is picked. Exceptions from the token exchange, the picker or the
        /// POST are logged and not rethrown.
        /// </summary>
        public static void StartSession(string userName, string password, string companyId, GoToAssistOpenSessionModes sessionMode, string refreshToken, Guid connectionID)
        {
            try
            {
                var accessToken = GenerateAccessToken(userName, password, refreshToken, connectionID);
                if(sessionMode == GoToAssistOpenSessionModes.UnAttendedSession)
                {
                    var sessionUrl = GenerateUrl(accessToken, "");
                    runURL(sessionUrl);
                }  
                else
                {
                    var machineUuid = UIService.SelectGoToAssistComputer(companyId, accessToken);
                    if (!String.IsNullOrEmpty(machineUuid))
                    {
                         var sessionUrl = GenerateUrl(accessToken, machineUuid);
                        runURL(sessionUrl);
                    }
                }
            
                // Runs whenever nothing above threw, including when no machine was picked.
                runURL(FileUtils.Combine(FileManager.TempDirectory, EXECUTABLE_NAME));
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);
            }
        }

        /// <summary>
        /// Same chain as StartSession for an already known machine: token, session POST, launch
        /// URL, then the temp file; exceptions are only logged.
        /// </summary>
        public static void StartSessionWithMachine(string userName, string password, string machineUuid, string refreshToken, Guid connectionID)
        {
            try
            {
                runURL(GenerateUrl(GenerateAccessToken(userName, password, refreshToken, connectionID), machineUuid));
              
                runURL(FileUtils.Combine(FileManager.TempDirectory, EXECUTABLE_NAME));
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);
            }
        }

        //helper functions
        static HttpWebRequest createMachineGetRequest(string companyId, string accessToken, int offset = 0)
        {
            // Each page request is a new HttpWebRequest; companyId and offset are placed into the
            // path and query as given.
            var httpWebRequest = (HttpWebRequest)WebRequest.Create($"https://api.getgo.com/G2A/rest/v1/companies/{companyId}/machines?offset={offset}");
            httpWebRequest.Accept = "application/json";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Headers.Add("Authorization", accessToken);
            httpWebRequest.CookieContainer = cookieContainer;
            return httpWebRequest;
        }

        /// <summary>
        /// POSTs a screen-sharing session request and returns startScreenSharing.launchUrl from the
        /// reply, normalized through Uri. Nothing is caught here: a WebException, a reply missing
        /// either field or a malformed URL reaches the caller.
        /// </summary>
        private static string GenerateUrl(string accessToken, string machineUuid)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(API_PATH_SESSIONS);
            httpWebRequest.Accept = "application/json";
            httpWebRequest.Headers.Add("Authorization", accessToken);
            httpWebRequest.CookieContainer = cookieContainer;
            httpWebRequest.Method = "POST";

           
            
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                // Example: machineUuid abc yields
                // {"sessionType":"screen_sharing","machineUuid":"abc"}; an empty id yields an
                // empty machineUuid string.
                string json = "{\"sessionType\":\"screen_sharing\"," +
                              "\"machineUuid\":\"" + machineUuid + "\"}";

                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var result = streamReader.ReadToEnd();
                var obj = JObject.Parse(result);
                return new Uri((string)obj["startScreenSharing"]["launchUrl"]).ToString();
            }
        }
      

        /// <summary>
        /// Renders a value as text: null gives an empty string, a bool gives lowercase true or
        /// false, and each item of an IList or IDictionary is rendered recursively. Anything else
        /// uses ToString. Example: a list holding true, null and 5 gives "[\n" followed by
        /// "true,,5]".
        /// </summary>
        public static string Stringify(this object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            if (obj is DateTime)
            {
                // ToUniversalTime returns a value of Utc kind, so K writes Z; a value of
                // unspecified kind is treated as local time before conversion.
                var datetime = (DateTime) obj;
                return datetime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss%K");
            }

            if (obj is bool)
            {
                return ((bool) obj).ToString().ToLower();
            }

            // The as operators bind before ??, so this tries IList, then IDictionary. A string is
            // IEnumerable but neither of these, so it falls through to ToString instead of being
            // split into characters.
            var collection = (obj as IList) ?? (obj as IDictionary) as IEnumerable;
            if (collection == null)
            {
                return obj.ToString();
            }

            return "[\n" + String.Join(",", collection.Cast<object>().Select(item => item.Stringify())) + "]";
        }


        /// <summary>
        /// Sends the OAuth2 token requests: parameters go in the query string and client
        /// credentials as Basic auth, and the JSON reply is reduced to its refresh and access
        /// tokens.
        /// </summary>
        public class ApiInvoker
        {


            private readonly Dictionary<String, String> defaultHeaderMap =
                    new Dictionary<string, string>
                   {
                       { "CALLING_CLIENT", "GoToCoreLib .NET SDK version 1.0.0" }
                   };

            private static readonly ApiInvoker instance = new ApiInvoker();

            public static ApiInvoker GetInstance()
            {
                return instance;
            }

            /// <summary>
            /// Returns its input unchanged, so query keys and values reach the URL exactly as
            /// given.
            /// </summary>
            public string EscapeString(string str)
            {
                return str;
            }

            public GoToAssistLoginResponse InvokeAPI(string basePath, String path, String method, Dictionary<String, String> queryParams, Object body, Dictionary<String, String> headerParams, Type responseType, String contentType)
            {
                return InvokeAPI(basePath, path, method, queryParams, headerParams, contentType);
            }
            /// <summary>
            /// Returns the parsed tokens on status 200, an empty response object on any other
            /// status that GetResponse lets through, and null after logging any exception.
            /// </summary>
            private GoToAssistLoginResponse InvokeAPI(string basePath, String path, String method, Dictionary<String, String> queryParams, Dictionary<String, String> headerParams, String contentType)
            {
                var paramsAppendString = new System.Text.StringBuilder();

                foreach (var queryParamsKeyValuePair in queryParams)
                {
                    var val = queryParamsKeyValuePair.Value;
                    // A null value drops the pair, key included; an empty string is still written
                    // as key=.
                    if (val == null)
                    {
                        continue;
                    }
                    // The first written pair gets ?, each later one &. Example: grant_type X, a
                    // null code and redirect_uri Y give ?grant_type=X&redirect_uri=Y.
                    paramsAppendString.Append(paramsAppendString.ToString().Length == 0 ? "?" : "&");
                    paramsAppendString.Append(this.EscapeString(queryParamsKeyValuePair.Key)).Append("=").Append(this.EscapeString(val));
                }

                String queryString = paramsAppendString.ToString();

                // One trailing slash is removed so that a path starting with / does not double it.
                // Example: a base ending in v2/ plus /token joins as v2/token.
                basePath = basePath.EndsWith("/") ? basePath.Substring(0, basePath.Length - 1) : basePath;
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(basePath + path + queryString);
                httpWebRequest.Method = method;

                // Encode the credentials.
                byte[] credentialBuffer = System.Text.Encoding.Default.GetBytes($"{CONSUMER_KEY}:{CONSUMER_SECRET}");

                // The Basic credentials are the base64 of CONSUMER_KEY and CONSUMER_SECRET joined
                // by a colon, with the text turned into bytes by Encoding.Default.
                httpWebRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(credentialBuffer));
                httpWebRequest.ContentType = contentType;
                httpWebRequest.Accept = "application/json";

                foreach (var headerParamsKeyValuePair in headerParams)
                {
                    // HttpWebRequest reserves Accept for its property, so a non-empty caller
                    // Accept is set there. Other headers replace any header of the same name,
                    // including the Authorization set above.
                    if (headerParamsKeyValuePair.Key == "Accept" && !string.IsNullOrEmpty(headerParamsKeyValuePair.Value))
                    {
                        httpWebRequest.Accept = headerParamsKeyValuePair.Value;
                    }
                    else
                    {
                        httpWebRequest.Headers[headerParamsKeyValuePair.Key] = headerParamsKeyValuePair.Value;
                    }
                }

                foreach (var defaultHeaderMapKeyValuePair in defaultHeaderMap)
                {
                    httpWebRequest.Headers[defaultHeaderMapKeyValuePair.Key] = defaultHeaderMapKeyValuePair.Value;
                }

                switch (method)
                {
                    case "GET":
                        break;
                    case "HEAD":
                        break;
                    case "POST":
                        break;
                    case "PUT":
                        break;
                    case "DELETE":
                        break;
                    default:
                        LogManager.LogDebug("Unexpected method " + method);
                        break;
                }

                try
                {

                    var loginResponse = new GoToAssistLoginResponse();
                    using (var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        // Error statuses never reach this test, because GetResponse throws a
                        // WebException for them and the catch returns null.
                        if (HttpStatusCode.OK == httpResponse.StatusCode)
                        {
                            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                            {
                                JObject tokenResponse =
                                  JsonConvert.DeserializeObject<JObject>(streamReader.ReadToEnd());

                                // A reply missing either field throws here on the null token and
                                // ends in the catch, which returns null.
                                loginResponse.RefreshToken = tokenResponse["refresh_token"].ToString();
                                loginResponse.AccessToken = tokenResponse["access_token"].ToString();
                                return loginResponse;
                            }
                        }
                    }
                    return loginResponse;
                 
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                    return null;
                }
            }


        }

        /// <summary>
        /// Builds the authorise URL and the two token grants, authorization code and refresh token,
        /// against one fixed OAuth2 base path.
        /// </summary>
        public class OAuth2Api
        {
            private ApiInvoker apiInvoker = ApiInvoker.GetInstance();
            private String basePath = "https://api.getgo.com/oauth/v2";

            /// <summary>
            /// GetAccessTokenResponse returns the GoToAssistLoginResponse information for an authorization code.
            /// </summary>
            /// <param name="responseKey">The code returned from the initial oauth authFlow.</param>
            /// <returns>GoToAssistLoginResponse</returns>
            public GoToAssistLoginResponse GetAccessTokenResponse(string responseKey, string redirectUri)
            {
                var queryParams = new Dictionary<String, String>()
                {
                        { "grant_type", "authorization_code" },
                        { "code", responseKey },
                        { "redirect_uri", redirectUri }
                };
                var headerParams = new Dictionary<String, String>();

                // The grant parameters travel in the query string; no body is written, even though
                // the content type names a form.
                var result = apiInvoker.InvokeAPI(basePath, "/token", "POST", queryParams, null, headerParams,
                        typeof(GoToAssistLoginResponse), "application/x-www-form-urlencoded");
                return result;
            }

            public string GetOAuth2AuthorisationUrl(string clientId, string redirectUrl)
            {
                // Example: client id C and escaped redirect R give
                // basePath/authorize?client_id=C&response_type=code&redirect_uri=R.
                return string.Format(basePath + "/authorize?client_id={0}&response_type=code&redirect_uri={1}", clientId, redirectUrl);
            }

            /// <summary>
            /// GetRefreshTokenResponse returns the GoToAssistLoginResponse information for a specific refresh token.
            /// </summary>
            /// <param name="refreshToken">The refresh token retrieved from the access token.</param>
            /// <returns>GoToAssistLoginResponse</returns>
            public GoToAssistLoginResponse GetRefreshTokenResponse(string refreshToken, string redirectUri)
            {
                var queryParams = new Dictionary<String, String>()
                {
                    { "grant_type", "refresh_token" },
                    { "refresh_token", refreshToken },
                    { "redirect_uri", redirectUri }
                };
                var headerParams = new Dictionary<String, String>();

                var result = apiInvoker.InvokeAPI(basePath, "/token", "POST", queryParams, null, headerParams,
                        typeof(GoToAssistLoginResponse), "application/x-www-form-urlencoded");
                return result;
            }
        }
    }
}
