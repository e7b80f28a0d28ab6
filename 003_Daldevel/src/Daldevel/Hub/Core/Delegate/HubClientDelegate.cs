/*
 * Message handler that sits under each HubClient. For every request it finds the user's sign-in
 * record by email and sets the bearer token and a hub-platform header. When the hub answers 401,
 * it refreshes the tokens at the endpoint from LucidAuthenticationManager, stores them in the
 * shared record and sends the request once more. Errors during refresh or during the second send
 * are reported through HubAuthenticationManager.OnHandleException.
 */
using Daldevel.Hub.Core.Authentication;
using IdentityModel.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Daldevel.Hub.Core.Delegate
{
    public class HubClientDelegate : DelegatingHandler
    {
        private Func<Exception> logErrorFunc { get; set; }
        private string username { get; set; }

        public HubClientDelegate(string username, Func<Exception> logErrorFunc = null)
        {
            // The inner handler performs the real network send and decompresses gzip and deflate
            // responses.
            this.InnerHandler = new HttpClientHandler()
            {
                AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate,
            };

            this.logErrorFunc = logErrorFunc;
            this.username = username;
        }

        /// <summary>
        /// Returns the pair in the order (refresh token, access token), or two empty strings on any
        /// failure. It does not throw, because every exception is caught and reported.
        /// </summary>
        public async Task<(string, string)> RefreshTokenWithoutAuthenticationContext(string refreshToken)
        {
            var client = new HttpClient();
            try
            {
                string tokenEndpoint = await LucidAuthenticationManager.GetTokenEndpoint(this.username);
                if (tokenEndpoint == string.Empty)
                {
                    HubAuthenticationManager.OnHandleException?.Invoke(this, new Exception("Unable to connect to Daldevel account."));
                    return (string.Empty, string.Empty);
                }

                // The record is read again here to get the client ID that the refresh request
                // needs.
                var lucidAuthInformation = LucidAuthenticationManager.LucidAuthenticationInformations.FirstOrDefault(a => a.CurrentUserEmail == username);
                if (lucidAuthInformation == null)
                {
                    return (string.Empty, string.Empty);
                }

                // The client ID is posted in the body, and no client secret is sent.
                var response = await client.RequestRefreshTokenAsync(new RefreshTokenRequest
                {
                    Address = tokenEndpoint,
                    ClientId = lucidAuthInformation.ClientID,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    RefreshToken = refreshToken,
                    Parameters = new Dictionary<string, string>()
                });

                return response.IsError ? (string.Empty, string.Empty) : (response.RefreshToken, response.AccessToken);
            }
            catch(Exception e)
            {
                HubAuthenticationManager.OnHandleException?.Invoke(this, e);
                return (string.Empty, string.Empty);
            }
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            var lucidAuthInformation = LucidAuthenticationManager.LucidAuthenticationInformations.FirstOrDefault(a => a.CurrentUserEmail == username);
            if (lucidAuthInformation == null)
            {
                // Without a record there is no token to send, so a 401 is built locally and
                // nothing goes over the network.
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }

            SetCustomHeaders(request, lucidAuthInformation);

            var response = await base.SendAsync(request, cancellationToken);
            // Only a 401 triggers a refresh. Every other status, including errors, is returned
            // unchanged.
            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return response;
            }

            var (refreshToken, accessToken) = await RefreshTokenWithoutAuthenticationContext(lucidAuthInformation.RefreshToken);

            // The new pair is written into the shared record, so later requests for this user from
            // any client send it.
            lucidAuthInformation.AccessToken = accessToken;
            lucidAuthInformation.RefreshToken = refreshToken;

            // Headers are set again because the first send carried the old token.
            SetCustomHeaders(request, lucidAuthInformation);

            // Exceptions from the second send are reported and then rethrown. There is no third
            // attempt, so a second 401 is returned to the caller as it is.
            try
            {
                response = await base.SendAsync(request, cancellationToken);
            }
            catch (Exception e)
            {
                HubAuthenticationManager.OnHandleException?.Invoke(this, e);
                throw;
            }

            return response;
        }

        private void SetCustomHeaders(HttpRequestMessage request, LucidAuthenticationInformation lucidAuthInformation)
        {
            if (lucidAuthInformation == null) 
            {
                return;
            }

            // Setting Authorization replaces any earlier value. hub-platform is removed first
            // because Headers.Add would otherwise add a second value.
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", lucidAuthInformation.AccessToken);
            request.Headers.Remove("hub-platform");
            request.Headers.Add("hub-platform", 5.ToString());
        }
    }
}
