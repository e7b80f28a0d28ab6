namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// A VPN add-on that also takes the credentials to use.
    /// </summary>
    public interface IVPNAddOn2 : IVPNAddOn
    {
        bool SupportCredentials { get; }

        string SetDomain(string properties, string domain);

        string SetPassword(string properties, string password);

        string SetUserName(string properties, string userName);
    }
}
