/*
 * A single lookup that maps a parameter object to a password result object.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ICyberArkAimService : IService
    {
        CyberArkAimPassword GetPassword(CyberArkAimParameter parameters);
    }
}
