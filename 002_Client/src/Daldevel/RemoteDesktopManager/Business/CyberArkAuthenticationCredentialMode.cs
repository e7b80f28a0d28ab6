namespace Daldevel.RemoteDesktopManager.Business
{
    public enum CyberArkAuthenticationCredentialMode
    {
        Manual,
        AdvancedAuthenticationManagement
    }
}
