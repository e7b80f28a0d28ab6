/*
 * Read-only answer to a challenge question, with a Cancel flag.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IUserChallengeQuestionResult
    {
        bool Cancel { get; }
        string Response { get; }
    }
}
