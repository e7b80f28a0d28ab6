/*
 * Result that holds one settable flag for not showing a message again.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISystemMessageResult
    {
        bool DontShowMessageAgain { get; set; }
    }
}
