using Daldevel.RemoteDesktopManager.Business;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// Third version of the session add-on contract: credentials kept in the add-on's properties,
    /// session logging and the actions the add-on offers. The Set methods return the changed
    /// properties.
    /// </summary>
    public interface ISessionAddOn3 : ISessionAddOn2
    {
        string[] Keywords { get; }

        IOpenedProcessAction[] OpenedProcessActions { get; }

        ISessionAction[] SessionActions { get; }

        bool SupportBatchEdit { get; }

        bool SupportCredentialRepository { get; }

        bool SupportCredentials { get; }

        ConnectionLogCloseMode SupportLogCloseEmbedded { get; }

        ConnectionLogCloseMode SupportLogCloseExternal { get; }

        bool SupportReconnect { get; }

        string SetDomain(string properties, string domain);

        string SetPassword(string properties, string password);

        string SetUserName(string properties, string userName);
    }
}
