/*
 * Interface for a service that lists two-factor descriptors, finds one by authentication type or
 * name, and validates two-factor info.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITwoFactorService : IService
    {
        BaseTwoFactorDescriptor[] Descriptors { get; }

        BaseTwoFactorDescriptor Find(TwoFactorAuthenticationType authenticationType);

        BaseTwoFactorDescriptor FindByName(string name);

        /// <summary>
        /// Data-source mode checks the info against a given connection data source; server mode
        /// below takes no data source.
        /// </summary>
        bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource);

        bool ValidateServerMode(TwoFactorInfo info);
    }
}
