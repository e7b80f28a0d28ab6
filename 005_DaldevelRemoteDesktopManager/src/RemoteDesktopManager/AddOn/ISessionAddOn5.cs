namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// Fifth version of the session add-on contract: the port kept in the add-on's properties.
    /// </summary>
    public interface ISessionAddOn5 : ISessionAddOn4
    {
        int GetDefaultPort(string properties);

        int GetPort(string properties);

        string SetPort(string properties, int port);
    }
}
