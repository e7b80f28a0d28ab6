/*
 * Read-only challenge outcome: a Cancel flag plus friendly name and text.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IUserChallengeResult
    {
        bool Cancel { get; }
        string FriendlyName { get; }
        string FriendlyText { get; }
    }
}
