/*
 * Sends string data over a virtual channel chosen by its name.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public interface IJumpClient
    {
        void SendOnVirtualChannel(string channelName, string data);
    }
}
