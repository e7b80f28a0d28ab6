/*
 * Read-only prompt result: a canceled flag and a result string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPromptCyberArkAIMResult
    {
        bool Canceled { get; }

        string Result { get; }
    }
}
