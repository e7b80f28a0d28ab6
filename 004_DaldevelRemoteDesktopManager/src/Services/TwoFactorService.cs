/*
 * Exposes the static TwoFactorManager as a service: every member forwards its arguments unchanged
 * and returns the manager's result, so lookup and validation rules live in the manager.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
namespace Daldevel.RemoteDesktopManager.Services
{
    public class TwoFactorService : ITwoFactorService
    {
        public BaseTwoFactorDescriptor[] Descriptors => TwoFactorManager.Descriptors;

        public string ServiceName => "TwoFactorService";

        public BaseTwoFactorDescriptor Find(TwoFactorAuthenticationType authenticationType)
        {
            return TwoFactorManager.Find(authenticationType);
        }

        public BaseTwoFactorDescriptor FindByName(string name)
        {
            return TwoFactorManager.FindByName(name);
        }

        /// <summary>
        /// Validation comes in two forms: against a given data source, or in server mode with the
        /// info alone.
        /// </summary>
        public bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource)
        {
            return TwoFactorManager.ValidateDataSourceMode(info, dataSource);
        }

        public bool ValidateServerMode(TwoFactorInfo info)
        {
            return TwoFactorManager.ValidateServerMode(info);
        }
    }
}
