/*
 * Stores, reads and removes refresh tokens by user name through LucidService, forwarding each call
 * unchanged.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Kernel;
using System.Security.Cryptography;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class LucidManager
    {
        internal static void AddRefreshToken(string username, string refreshToken)
        {
            LucidService.AddRefreshToken(username, refreshToken);
        }

        /// <summary>
        /// Looks up by the same username string passed to AddRefreshToken; no token is cached in
        /// this class.
        /// </summary>
        internal static string GetRefreshToken(string username)
        {
            return LucidService.GetRefreshToken(username);
        }

        internal static void RemoveRefreshToken(string username)
        {
            LucidService.RemoveRefreshToken(username);
        }
    }
}
