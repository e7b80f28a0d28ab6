using System.Diagnostics;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// An add-on that opens sessions. Its settings are kept in the entry as a properties string,
    /// read and changed through the Get/Set methods.
    /// </summary>
    public interface ISessionAddOn : IAddOn
    {
        bool SupportEmbedded { get; }

        bool SupportExternal { get; }

        string GetHost(string properties);

        /// <summary>
        /// The processes of the sessions this add-on has open.
        /// </summary>
        Process[] GetOpenedConnections();

        string SetHost(string properties, string host);
    }
}
