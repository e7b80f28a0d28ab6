/*
 * Result of fetching credentials from the server. The constructor sets every string, ErrorMessage
 * included, to empty rather than null, so callers can read any field without a null check unless
 * something later assigns null.
 */
namespace Daldevel.RemoteDesktopManager.Business.SecretServer
{
    public class SecretServerGetCredentialsResult
    {
        public SecretServerGetCredentialsResult()
        {
            this.ErrorMessage = string.Empty;
            this.Username = string.Empty;
            this.Domain = string.Empty;
            this.Password = string.Empty;
            this.PrivateKey = string.Empty;
            this.PrivateKeyPassword = string.Empty;
        }

        public string Domain { get; set; }
        public string ErrorMessage { get; set; }
        public string Password { get; set; }
        public string PrivateKey { get; set; }
        public string PrivateKeyPassword { get; set; }
        public string Username { get; set; }
    }
}
