/*
 * HTTP message handler for personal hub API calls that puts the bearer token from
 * HubPersonalWebAuthentication on every request. On a 401 reply it refreshes the token without a
 * browser window and sends the same request once more; the second response is returned whatever
 * its status.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalClientDelegate : DelegatingHandler
    {
        private readonly HubPersonalWebAuthentication webAuthentication;

        public HubPersonalClientDelegate(HubPersonalWebAuthentication webAuthentication)
        {
            this.webAuthentication = webAuthentication;
            // Real network sending happens in this HttpClientHandler, which base.SendAsync
            // forwards to.
            InnerHandler = new HttpClientHandler();
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            SetAuthenticationHeaderValue(request);

            var response = await base.SendAsync(request, cancellationToken);
            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return response;
            }

            // If the refresh gets no new tokens it leaves BearerToken unchanged, so the retry
            // carries the old token.
            webAuthentication.RefreshBearerTokenWithoutBrowserWindow();
            SetAuthenticationHeaderValue(request);

            return await base.SendAsync(request, cancellationToken);
        }

        private void SetAuthenticationHeaderValue(HttpRequestMessage request)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", webAuthentication.BearerToken);
        }
    }
}
