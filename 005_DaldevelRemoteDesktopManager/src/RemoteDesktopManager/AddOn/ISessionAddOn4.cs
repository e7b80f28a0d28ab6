namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// Fourth version of the session add-on contract: reading the credentials back from the
    /// add-on's properties.
    /// </summary>
    public interface ISessionAddOn4 : ISessionAddOn3
    {
        string GetDomain(string properties);

        string GetPassword(string properties);

        string GetUserName(string properties);
    }
}
