/*
 * Holds the access and refresh tokens returned by a GoToAssist login. ToString gives a readable
 * dump of them.
 */
using System.Text;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    

    /// <summary>
    /// LoginResponse
    /// </summary>
    public class GoToAssistLoginResponse
    {
        /// <summary>
        /// Gets or Sets AccessToken
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets or Sets RefreshToken
        /// </summary>
        public string RefreshToken { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class LoginResponse {\n");

            // Null or empty tokens are left out, so a response with neither token prints only the
            // header and the closing brace.
            if (!string.IsNullOrEmpty(this.AccessToken))
            {
                // Token values are written out in full, so the returned text contains the
                // credentials themselves.
                sb.AppendFormat("  accessToken: {0}\n", this.AccessToken);
            }

            if (!string.IsNullOrEmpty(this.RefreshToken))
            {
                sb.AppendFormat("  refresh_token: {0}\n", this.RefreshToken);
            }

            sb.Append("}\n");
            return sb.ToString();
        }
    }
}
