namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    /// <summary>
    /// Lists the actions available for migrating connections.
    /// </summary>
    public interface IMigrationConnectionService : IService
    {
        MigrateConnectionAction[] Actions { get; }
    }
}
