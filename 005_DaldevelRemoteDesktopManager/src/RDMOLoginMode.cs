/*
 * Chooses between default login, offline password validation, or unlocking.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum RDMOLoginMode
    {
        Default,
        ValidateOfflinePassword,
        Unlock
    }
}
