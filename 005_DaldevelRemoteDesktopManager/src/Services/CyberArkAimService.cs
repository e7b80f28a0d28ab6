using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Facade over CyberArkAimManager, which asks the AIM web service for the password.
    /// </summary>
    public class CyberArkAimService : ICyberArkAimService
    {
        public string ServiceName => "CyberArkAimService";

        public CyberArkAimPassword GetPassword(CyberArkAimParameter parameters) => CyberArkAimManager.GetPassword(parameters);
    }
}
