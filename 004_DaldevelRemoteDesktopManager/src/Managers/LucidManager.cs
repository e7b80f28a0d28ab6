/*
 * Keeps Lucid refresh tokens per username by passing each add, get and remove straight to
 * OptionManager.Options. The tokens therefore live in that shared options object, alongside the
 * other settings it holds.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class LucidManager
    {
        public static void AddRefreshToken(string username, string refreshToken)
        {
            OptionManager.Options.AddLucidRefreshToken(username, refreshToken);
        }

        public static string GetRefreshToken(string username)
        {
            return OptionManager.Options.GetLucidRefreshToken(username);
        }

        public static void RemoveRefreshToken(string username)
        {
            OptionManager.Options.RemoveLucidRefreshToken(username);
        }
    }
}
