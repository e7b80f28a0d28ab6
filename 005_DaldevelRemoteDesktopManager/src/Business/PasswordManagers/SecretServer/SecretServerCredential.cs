/*
 * Bundles the login values for the password server, namely organization, domain, user name,
 * password and RADIUS password, stored as given without checks. It also has an AuthenticateResult
 * slot, which the constructor leaves null.
 */
namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer
{
    public class SecretServerCredential
    {
        public SecretServerCredential(string organization, string domain, string username, string password, string radiusPassword)
        {
            this.Organization = organization;
            this.Domain = domain;
            this.UserName = username;
            this.Password = password;
            this.RadiusPassword = radiusPassword;
        }

        public string Domain { get; set; }

        public string Organization { get; set; }

        public string Password { get; set; }

        public string RadiusPassword { get; set; }

        public SecretServerAuthenticateResult AuthenticateResult { get; set; }

        public string UserName { get; set; }
    }
}
