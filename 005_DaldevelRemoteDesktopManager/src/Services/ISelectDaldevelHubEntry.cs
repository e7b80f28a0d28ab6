namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    /// <summary>
    /// Result of choosing an entry from Daldevel Hub.
    /// </summary>
    public interface ISelectDaldevelHubEntry
    {
        bool Canceled { get; }

        Connection SelectedEntry { get; }
    }
}
