/*
 * Talks OAuth to the identity provider at the context's Authority: device-code sign-in, password
 * and refresh-token grants, a userinfo lookup, and an authorization-code exchange with a PKCE
 * verifier. Each operation first calls GetEndpoints, which fetches the discovery document under a
 * time limit. It then calls GetClient, which builds a fresh HttpClient that routes through the
 * context's WebProxy when one is set. Every network call blocks on its task. The
 * username-to-user-id cache and the sign-in flags are static, so all instances share them, and
 * sign-ins on different contexts still exclude each other.
 */
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Managers;
using IdentityModel.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Business.WebAuthentication
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class WebAuthentication
    {
        public WebAuthentication(DaldevelAuthenticationContext context)
        {
            AuthenticationContext = context;
        }

        /// <summary>
        /// Static state is shared by every instance, so only one device-code sign-in may run at a
        /// time: one asked for while another waits (from the waiting dialog's loop) gives no user.
        /// </summary>
        public static bool AuthenticationComplete { get; set; }
        /// <summary>
        /// The poller sets this when its loop ends without a cancel; it is cleared at the start of
        /// each sign-in.
        /// </summary>
        public static bool DeviceTimeoutHit { get; set; }
        public DaldevelAuthenticationContext AuthenticationContext { get; }
        /// <summary>
        /// Raised when the wait dialog is dismissed without OK; the poller checks it before each
        /// token request and stops.
        /// </summary>
        private static bool AuthenticationCancelled { get; set; }
        /// <summary>
        /// Keeps Authenticate from starting a second concurrent sign-in; the finally block always
        /// clears it.
        /// </summary>
        private static bool AuthenticationRunning { get; set; }
        /// <summary>
        /// Maps the username claim to the sub claim. Authenticate, GetLoginParameters and
        /// GetUserIDFromUsername fill it, and nothing here ever empties it.
        /// </summary>
        private static readonly Dictionary<string, string> userIds = new Dictionary<string, string>();
        /// <summary>
        /// The background poller writes this on success, and Authenticate reads it after the dialog
        /// closes.
        /// </summary>
        private static WebAuthenticationUser TempUserStore { get; set; }

        public string ApplicationPasswordToken(string username, string password)
        {
            try
            {
                var endpoint = GetEndpoints();
                var client = GetClient();
                // Resource-owner password grant with the client id sent in the form body; blocks
                // until the response arrives.
                TokenResponse response = client.RequestPasswordTokenAsync(new PasswordTokenRequest
                {
                    Address = endpoint.TokenEndpoint,
                    ClientId = AuthenticationContext.ClientID,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    UserName = username,
                    Password = password,
                    Parameters = new Dictionary<string, string>()
                }
                ).Result;

                // Provider errors and exceptions both produce an empty string, so callers must
                // test for empty rather than null.
                if (response.IsError)
                {
                    return string.Empty;
                }
                else
                {
                    return response.AccessToken;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
                return string.Empty;
            }
        }

        /// <summary>
        /// Device-code sign-in. Opens the verification page, polls the token endpoint in the
        /// background, and blocks on a wait dialog. Returns null if the dialog is cancelled, an
        /// exception is thrown or another sign-in still waits, and TempUserStore otherwise, which
        /// stays null if polling timed out.
        /// </summary>
        public WebAuthenticationUser Authenticate(string defaultUser, bool persistToken = true, Dictionary<string, string> extraAuthenticationParameters = null)
        {
            if (AuthenticationRunning) return null;

            try
            {
                var endpoint = GetEndpoints();
                var client = GetClient();
                // The request is built before AuthenticationRunning is set, but the finally block
                // clears the flag on every exit anyway.
                var request = GetRequestMessage(endpoint, defaultUser, extraAuthenticationParameters);
                AuthenticationRunning = true;
                // Asks the device authorization endpoint for a device code, a verification URI and
                // a polling interval, and blocks until the JSON arrives.
                var response = client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
                var result = JsonConvert.DeserializeObject<DeviceAuthenticationResult>(response);
                // Clears state from any earlier sign-in before the poller starts, so a stale user
                // or flag can't be mistaken for this run's result.
                AuthenticationComplete = false;
                AuthenticationCancelled = false;
                DeviceTimeoutHit = false;
                TempUserStore = null;

                // Opens the verification URI through xdg-open, so sign-in relies on that command
                // being present.
                Process.Start(@"xdg-open", result.VerificationURI);

                Task.Run(() =>
                {
                    try
                    {
                        // Polls every Interval seconds for one minute; an interval of 5 gives
                        // roughly twelve token requests.
                        System.TimeSpan lucidRefreshTokenInterval = System.TimeSpan.FromSeconds(result.Interval);
                        DateTime endTime = DateTime.Now.AddMinutes(1);
                        while (DateTime.Now < endTime)
                        {
                            if (AuthenticationCancelled)
                            {
                                break;
                            }

                            var requestMessage = new HttpRequestMessage(HttpMethod.Post, endpoint.TokenEndpoint)
                            {
                                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                                {
                                    ["grant_type"] = "urn:ietf:params:oauth:grant-type:device_code",
                                    ["client_id"] = AuthenticationContext.ClientID,
                                    ["device_code"] = result.DeviceCode
                                })
                            };

                            // The body is read and parsed before the status check. Any non-OK
                            // answer, such as one saying the user hasn't approved yet, just leads
                            // to the next sleep.
                            var refreshTokenResponse = client.SendAsync(requestMessage).Result;
                            var details = refreshTokenResponse.Content.ReadAsStringAsync().Result;
                            var refreshToken = JsonConvert.DeserializeObject<DeviceTokenAuthenticationResult>(details);

                            if (refreshTokenResponse.StatusCode == HttpStatusCode.OK)
                            {
                                // Claims come from the ID token; its username claim becomes both
                                // the Email and the key for the saved refresh token.
                                var claims = UserClaims.FromIdentityToken(refreshToken.IDToken, AuthenticationContext.ClientID, endpoint);

                                if (persistToken)
                                {
                                    // With persistToken false, which WebAuthenticationProvider
                                    // passes, nothing is written to the options here.
                                    OptionManager.Options.AddLucidRefreshToken(claims.GetClaimValue("username"), refreshToken.RefreshToken);
                                }

                                TempUserStore = new WebAuthenticationUser
                                {
                                    AuthenticationContext = AuthenticationContext,
                                    BearerToken = refreshToken.AccessToken,
                                    RefreshToken = refreshToken.RefreshToken,
                                    Email = claims.GetClaimValue("username"),
                                    GravatarImageUrl = claims.GetClaimValue("picture"),
                                    PrivateKeyBase64Url = claims.GetClaimValue("private_key"),
                                    UserId = claims.GetClaimValue("sub"),
                                };

                                AuthenticationComplete = true;
                                break;
                            }

                            // The sleep comes after a failed poll, not before the first one, so
                            // the first request goes out immediately.
                            Thread.Sleep(lucidRefreshTokenInterval);
                        }

                        if (!AuthenticationCancelled) { DeviceTimeoutHit = true; }
                    }
                    catch (Exception ex)
                    {
                        // A failure here only logs; it neither closes the wait dialog nor sets
                        // DeviceTimeoutHit.
                        ThreadManager.Invoke(() =>
                        {
                            LogManager.LogSilentError(ex.Message, true);
                        });
                    }
                });

                // Blocks until the dialog closes. Anything but OK tells the poller to stop at its
                // next check, which can come up to one interval later.
                if (Kernel.UIService.ShowWaitingForLucid() != DialogResult.OK)
                {
                    AuthenticationCancelled = true;
                    return null;
                }

                if (TempUserStore != null)
                {
                    // A null Email makes ContainsKey throw, and the outer catch turns that into a
                    // null result.
                    if (!userIds.ContainsKey(TempUserStore?.Email))
                    {
                        userIds.Add(TempUserStore.Email, TempUserStore.UserId);
                    }
                }

                return TempUserStore;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex.Message, true);
            }
            finally
            {
                // Reset even when returning after a cancel, though the poller task may keep
                // running until it sees the cancel flag.
                AuthenticationRunning = false;
            }

            return null;
        }

        /// <summary>
        /// Resolves a username to its user id. On a cache miss it redeems the stored refresh token
        /// and calls userinfo, then stores the rotated refresh token. Returns null if no token is
        /// stored, or if it no longer gives an access token (expired or revoked).
        /// </summary>
        public string GetUserIDFromUsername(string username)
        {
            if (userIds.ContainsKey(username))
            {
                return userIds[username];
            }
            else
            {
                // The refresh token is looked up by username in the saved options, the same entry
                // Authenticate writes when persistToken is true.
                var refreshToken = OptionManager.Options.GetLucidRefreshToken(username);
                if (refreshToken != null)
                {
                    var endpoint = GetEndpoints();
                    // The grant returns a new refresh token along with the access token; that new
                    // token is saved below under the same username.
                    var RefreshTokenResponse = RefreshToken(refreshToken);
                    var accessToken = RefreshTokenResponse.accessToken;
                    var newRefreshToken = RefreshTokenResponse.refreshToken;
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        return null;
                    }

                    var client = new HttpClient();
                    var userInfoRequest = new UserInfoRequest
                    {
                        Address = endpoint.UserInfoEndpoint,
                        Token = accessToken
                    };

                    var userInfo = client.GetUserInfoAsync(userInfoRequest).Result;
                    // If userinfo returns no sub claim, FirstOrDefault yields null and .Value
                    // throws to the caller, since nothing here catches it.
                    var userinfoId = userInfo.Claims.FirstOrDefault(x => x.Type == "sub").Value;

                    // Caching the id lets later lookups for this username skip the network
                    // entirely.
                    userIds.Add(username, userinfoId);
                    OptionManager.Options.AddLucidRefreshToken(username, newRefreshToken);
                    return userinfoId;
                }
            }

            return null;
        }

        /// <summary>
        /// Refresh-token grant returning the new refresh token, the access token and its lifetime
        /// in seconds. Provider errors and exceptions both give empty strings and 0, so test the
        /// access token with string.IsNullOrEmpty.
        /// </summary>
        public (string refreshToken, string accessToken, int expiresIn) RefreshToken(string token)
        {
            try
            {
                var endpoint = GetEndpoints();
                var client = GetClient();
                TokenResponse response = client.RequestRefreshTokenAsync(new RefreshTokenRequest
                {
                    Address = endpoint.TokenEndpoint,
                    ClientId = AuthenticationContext.ClientID,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    RefreshToken = token,
                    Parameters = new Dictionary<string, string>()
                }
                ).Result;

                if (response.IsError)
                {
                    return (string.Empty, string.Empty, 0);
                }
                else
                {
                    return (response.RefreshToken, response.AccessToken, response.ExpiresIn);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
                return (string.Empty, string.Empty, 0);
            }
        }

        /// <summary>
        /// Same grant as RefreshToken but with the client id from CloudService instead of the
        /// context's. The endpoints and proxy still come from the context, and failures give two
        /// empty strings.
        /// </summary>
        public (string refreshToken, string accessToken) RefreshTokenWithoutAuthenticationContext(string token)
        {
            try
            {
                var endpoint = GetEndpoints();
                var client = GetClient();
                TokenResponse response = client.RequestRefreshTokenAsync(new RefreshTokenRequest
                {
                    Address = endpoint.TokenEndpoint,
                    ClientId = Kernel.CloudService.GetLoginParametersClientID(),
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    RefreshToken = token,
                    Parameters = new Dictionary<string, string>()
                }
                ).Result;

                if (response.IsError)
                {
                    return (string.Empty, string.Empty);
                }
                else
                {
                    return (response.RefreshToken, response.AccessToken);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
                return (string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Builds a new client on each call; the handler is used only when a proxy is configured,
        /// otherwise a default HttpClient is returned.
        /// </summary>
        private HttpClient GetClient()
        {
            var hasProxy = false;

            var handler = new HttpClientHandler();

            if (AuthenticationContext.WebProxy != null)
            {
                hasProxy = true;
                handler.Proxy = AuthenticationContext.WebProxy;
                handler.UseProxy = true;
            }

            if (!hasProxy)
            {
                return new HttpClient();
            }
            else
            {
                return new HttpClient(handler);
            }
        }

        /// <summary>
        /// Get a CodeVerifier used for PKCE
        /// </summary>
        /// <returns>unique VerifierId</returns>
        private string GetCodeVerifier()
        {
            // Returns 32 random bytes encoded as Base64Url, the form a PKCE verifier takes.
            return global::IdentityModel.CryptoRandom.CreateUniqueId(32, global::IdentityModel.CryptoRandom.OutputFormat.Base64Url);
        }

        /// <summary>
        /// Get Endpoints for the Identity Provider
        /// </summary>
        /// <returns>Endpoints populated based on the Discover Document</returns>
        private Endpoints GetEndpoints()
        {
            var discoveryClient = GetClient();
            Task getDiscoveryTask;

            DiscoveryDocumentResponse discovery = null;
            getDiscoveryTask = Task.Run(() =>
            {
                discovery = discoveryClient.GetDiscoveryDocumentAsync(new DiscoveryDocumentRequest
                {
                    Address = AuthenticationContext.Authority,
                    Policy = new DiscoveryPolicy()
                }).Result;
            });

            // Wait limit in milliseconds: 10 s by default, or the configured timeout in seconds
            // when it is at least 5. A setting of 3 still waits 10 s, and a setting of 20 waits 20
            // s.
            int waitTime = 10000;

            if (OptionManager.Options.DaldevelAccountConnectionTimeout >= 5)
            {
                waitTime = OptionManager.Options.DaldevelAccountConnectionTimeout * 1000;
            }

            // A sleeping task serves as the timer, and WaitAny returns 1 when it finishes first.
            Task cancelDiscoveryTask = Task.Run(() =>
            {
                Thread.Sleep(waitTime);
            });

            // On timeout the discovery task is only abandoned, not cancelled, and the checks below
            // decide the outcome.
            if (Task.WaitAny(getDiscoveryTask, cancelDiscoveryTask) == 1)
            {
                LogManager.LogError("GetEndpoints timeout reached.");
            }

            // Discovery stays null when the timer won or when the discovery task threw, since that
            // exception is never observed.
            if (discovery == null)
            {
                throw new Exception("Unable to connect to Daldevel account.");
            }

            if (discovery.IsError)
            {
                LogManager.LogError(discovery.Error);
                throw new Exception("Unable to connect to Daldevel account.");
            }

            return new Endpoints(discovery);
        }

        /// <summary>
        /// Gets the AccessToken Response and return it as a WebAuthenticationUser
        /// </summary>
        /// <param name="url">full string of the url after it is redirected to the Redirect URL</param>
        /// <param name="codeVerifier">PKCE code used for the AuthenticationCodeTokenRequest</param>
        /// <returns>An object representing the AccessToken</returns>
        private WebAuthenticationUser GetLoginParameters(string url, Endpoints endpoints, string codeVerifier, bool persistToken = true)
        {

            // Parses the redirect URL's query to get the authorization code.
            AuthorizeResponse autorisationCodeResponse = new AuthorizeResponse(url);
            var client = GetClient();
            // Runs the code exchange on the thread pool and blocks for its result, sending the
            // PKCE verifier along with the code.
            var codeExchangeStatus = Task.Run(() =>
            {
                return client.RequestAuthorizationCodeTokenAsync(new AuthorizationCodeTokenRequest
                {
                    Address = endpoints.TokenEndpoint,
                    ClientId = AuthenticationContext.ClientID,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    Code = autorisationCodeResponse.Code,
                    RedirectUri = AuthenticationContext.RedirectUri,
                    CodeVerifier = codeVerifier,
                    Parameters = new Dictionary<string, string>()
                }
                );
            }).Result;

            var body = UserClaims.FromIdentityToken(codeExchangeStatus.IdentityToken, AuthenticationContext.ClientID, endpoints);

            // A null claims body ends here, before any token is saved or cached.
            if (body == null)
            {
                return null;
            }

            if (persistToken)
            {
                OptionManager.Options.AddLucidRefreshToken(body.GetClaimValue("username"), codeExchangeStatus.RefreshToken);
            }

            // The first id seen for a username is kept; later sign-ins don't overwrite it.
            if (!userIds.ContainsKey(body.GetClaimValue("username")))
            {
                userIds.Add(body.GetClaimValue("username"), body.GetClaimValue("sub"));
            }


            return new WebAuthenticationUser
            {
                AuthenticationContext = AuthenticationContext,
                BearerToken = codeExchangeStatus.AccessToken,
                RefreshToken = codeExchangeStatus.RefreshToken,
                Email = body.GetClaimValue("username"),
                GravatarImageUrl = body.GetClaimValue("picture"),
                PrivateKeyBase64Url = body.GetClaimValue("private_key"),
                UserId = body.GetClaimValue("sub"),
            };
        }

        /// <summary>
        /// Gets the RequestMessage with all the parameters required to start the authentication phase
        /// </summary>
        /// <returns>the RequestMessage</returns>
        private HttpRequestMessage GetRequestMessage(Endpoints endpoints, string defaultUser, Dictionary<string, string> extraParameters)
        {
            // client_id, the scopes joined by spaces, and auth_type none are always sent; for
            // example, scopes openid and profile become scope=openid profile.
            var parameters = new Dictionary<string, string>
            {
                { "client_id", AuthenticationContext.ClientID },
                { "scope", string.Join(" ", AuthenticationContext.Scope) },
                { "auth_type", "none" },
            };

            if (!string.IsNullOrEmpty(defaultUser))
            {
                parameters.Add("login_hint", defaultUser);
            }

            if (AuthenticationContext.ForcePrompt)
            {
                parameters.Add("prompt", "login");
            }

            // Any exception from reading the machine name just leaves hostname out of the request.
            try
            {
                string hostname = Environment.MachineName;
                if (!string.IsNullOrEmpty(hostname))
                {
                    parameters.Add("hostname", hostname);
                }
            }
            catch
            {
            }

            if (extraParameters != null)
            {
                // Extra parameters can add keys but never override the ones set above: with extras
                // scope=x and foo=bar, only foo is added.
                foreach (var keyValue in extraParameters.Where(keyValue => !parameters.ContainsKey(keyValue.Key)))
                {
                    parameters.Add(keyValue.Key, keyValue.Value);
                }
            }

            var content = new FormUrlEncodedContent(parameters);

            content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            // Posted to the device authorization endpoint, because Authenticate runs the
            // device-code flow.
            return new HttpRequestMessage(HttpMethod.Post, endpoints.DeviceAuthorizationEndpoint) { Content = content };
        }

        private CookieContainer GetCookieContainer(string url)
        {
            // Passes through to the cookie service for the given URL.
            return Kernel.CookiesService.GetCookieContainer(url);
        }
    }
}
