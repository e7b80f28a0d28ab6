/*
 * Copies the errors and the token from a web-service authenticate result into plain properties.
 * The constructor never leaves either one null: a null result or null fields leave an empty array
 * and an empty string, so callers can read Errors.Length and Token directly.
 */
using Daldevel.RemoteDesktopManager.SSWebService101;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer
{
    public class SecretServerAuthenticateResult
    {
        public SecretServerAuthenticateResult(AuthenticateResult authenticate)
        {
            this.Token = string.Empty;
            this.Errors = new string[0];
            if (authenticate == null)
            {
                return;
            }

            if (authenticate.Errors != null)
            {
                this.Errors = (string[])authenticate.Errors.Clone();
            }

            if (authenticate.Token != null)
            {
                this.Token = (string)authenticate.Token.Clone();
            }
        }

        public string[] Errors { get; set; }
        public string Token { get; set; }
    }
}
