namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Where a set of credentials comes from (typed in, another entry, the private vault, the
    /// user's personal credentials, ...) and, once resolved, the user name and password.
    /// </summary>
    public class CredentialModeInfo
    {
        public string CredentialConnectionGroup { get; set; }

        public string CredentialConnectionID { get; set; }

        public string CredentialDynamicDescription { get; set; }

        public string CredentialDynamicValue { get; set; }

        public CredentialSourceMode CredentialSource { get; set; }

        public string Password { get; set; }

        public string PrivateVaultSearchString { get; set; }

        public string UserName { get; set; }
    }
}
