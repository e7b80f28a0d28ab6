/*
 * Adds a bearer token and a hub-platform header to each outgoing request. On a 401 response it
 * refreshes the token through HubWebAuthentication without a browser window and sends the same
 * request once more. Its inner handler decompresses gzip and deflate responses.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using static Daldevel.RemoteDesktopManager.Business.DataSources.HubWebAuthentication;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
	public class HubClientDelegate : DelegatingHandler
	{
		private readonly HubWebAuthentication webAuthentication;

		public HubClientDelegate(HubWebAuthentication webAuthentication)
		{
			this.webAuthentication = webAuthentication;

			this.InnerHandler = new HttpClientHandler()
			{
				AutomaticDecompression =  DecompressionMethods.GZip | DecompressionMethods.Deflate
			};
		}

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
		{
			// Apply any headers or other logic:
			this.SetCustomHeaders(request);

			// And continue with the pipeline after doing so:
			var firstResponse = await base.SendAsync(request, cancellationToken);

			// Any status other than 401, including other errors, is returned as it is.
			if (firstResponse.StatusCode != HttpStatusCode.Unauthorized)
			{
				return firstResponse;
			}

			// in this case we will force a refresh
			this.webAuthentication.RefreshBearerTokenWithoutBrowserWindow();

			// And continue the call again
			this.SetCustomHeaders(request);

			// The second response is returned whatever its status, so each call sends the request
			// at most twice.
			return await base.SendAsync(request, cancellationToken);
		}

		private void SetCustomHeaders(HttpRequestMessage request)
		{
			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this.webAuthentication.BearerToken);
			// Headers.Add appends, so the old value is removed first. This keeps the header from
			// appearing twice on a retry. The Authorization assignment above simply replaces the
			// old value.
			request.Headers.Remove("hub-platform");
			// The platform is sent as the enum's integer value.
			request.Headers.Add("hub-platform", ((int)Platform.Linux).ToString());
		}
	}
}
