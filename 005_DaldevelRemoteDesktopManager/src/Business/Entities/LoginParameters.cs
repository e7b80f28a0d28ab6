namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// What the client sends to a Daldevel server to sign in: its identity and the user's proof.
    /// </summary>
    public class LoginParameters
    {
        public string Client { get; set; }

        public string LocalMachineName { get; set; }

        public string LocalUserName { get; set; }

        public string Password { get; set; }

        public string Platform { get; set; }

        public string PublicIPAddress { get; set; }

        public string RepositoryID { get; set; }

        /// <summary>
        /// The serialized two-factor information the user gave.
        /// </summary>
        public string Twofactor { get; set; }

        public string TwoFactorID { get; set; }

        public bool UseAzureADAuthentication { get; set; }

        public bool UseWindowsAuthentication { get; set; }

        public string Version { get; set; }
    }
}
