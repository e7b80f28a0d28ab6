/*
 * Extends the login credentials with the private key and user id that WebAuthentication fills from
 * the ID token's private_key and sub claims.
 */
using Daldevel.Cloud.ApiWrapper;

namespace Daldevel.RemoteDesktopManager.Business.WebAuthentication
{
    public class WebAuthenticationUser : DaldevelLoginCredentials
    {
        /// <summary>
        /// Base64 encoded private key
        /// </summary>
        public string PrivateKeyBase64Url { get; set; }

        public string UserId { get; set; }
    }
}
