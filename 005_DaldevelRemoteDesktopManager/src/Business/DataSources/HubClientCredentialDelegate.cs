/*
 * Adds a bearer token from a shared HubCredentialWebAuthentication to every outgoing HTTP request.
 * On a 401 response it refreshes that token without a browser window and sends the same request
 * again. The inner handler it builds decompresses Deflate and GZip responses.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubClientCredentialDelegate : DelegatingHandler
    {
        private readonly HubCredentialWebAuthentication webAuthentication;

        public HubClientCredentialDelegate(HubCredentialWebAuthentication webAuthentication)
        {
            this.webAuthentication = webAuthentication;

            this.InnerHandler = new HttpClientHandler()
            {
                AutomaticDecompression = System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.GZip
            };
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            SetAuthenticationHeaderValue(request);

            var response = await base.SendAsync(request, cancellationToken);

            if (response.StatusCode != System.Net.HttpStatusCode.Unauthorized)
                return response;

            // Only one retry is made, and the second response is returned whatever its status. If
            // the refresh yields no new token, BearerToken is unchanged and the same header is
            // sent again.
            this.webAuthentication.RefreshBearerTokenWithoutBrowserWindow();

            SetAuthenticationHeaderValue(request);
            return await base.SendAsync(request, cancellationToken);
        }

        private void SetAuthenticationHeaderValue(HttpRequestMessage request)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", webAuthentication.BearerToken);
        }
    }
}
