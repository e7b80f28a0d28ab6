/*
 * Forwards a QuickConnectParameter from the Services.Managers namespace to QuickConnectManager and
 * returns its bool result unchanged. The service keeps no state.
 */
using Daldevel.RemoteDesktopManager.Services.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class QuickConnectService : IQuickConnectService
    {
        public string ServiceName
        {
            get
            {
                return "QuickConnectService";
            }
        }

        public bool QuickConnect(Services.Managers.QuickConnectParameter parameter)
        {
            return QuickConnectManager.QuickConnect(parameter);
        }
    }
}
