namespace Daldevel.RemoteDesktopManager.Business
{
    public enum UserType
    {
        Basic,
        Administrator,
        Vault,
        Role
    }
}
