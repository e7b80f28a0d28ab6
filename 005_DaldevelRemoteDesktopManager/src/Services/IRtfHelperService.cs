/*
 * Service contract with one call, which takes an rtf string and returns a text string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRtfHelperService : IService
    {
        string ToText(string rtf);
    }
}
