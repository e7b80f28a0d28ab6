// Stand-in for CloudWebClient of Daldevel.Cloud.ApiWrapper, the maker's REST client of its cloud
// service, compiled into the program with the other clients that take its types. The service is
// not here: each call fails with the WebException of an unreachable server. Only the members the
// callers use so far.
using System.Net;
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.IdentityModel;

namespace Daldevel.Cloud.ApiWrapper
{
    public class CloudWebClient
    {
        private readonly string baseAddress;

        public CloudWebClient(string baseAddress, DaldevelAuthenticationContext authenticationContext)
        {
            this.baseAddress = baseAddress;
            AuthenticationContext = authenticationContext;
        }

        public DaldevelAuthenticationContext AuthenticationContext { get; }

        public DaldevelLoginCredentials DaldevelLoginCredentials { get; set; } = new DaldevelLoginCredentials();

        public InfoMultipleDataEntity<UserService> GetHubs()
        {
            throw Unreachable();
        }

        protected virtual void SetRequestHeaders(HttpWebRequest webRequest)
        {
            if (!string.IsNullOrEmpty(DaldevelLoginCredentials?.BearerToken))
            {
                webRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + DaldevelLoginCredentials.BearerToken;
            }
        }

        private WebException Unreachable()
        {
            return new WebException("Unable to connect to the remote server " + baseAddress, WebExceptionStatus.ConnectFailure);
        }
    }
}
