namespace Daldevel.RemoteDesktopManager.Business
{
    public enum OTPCredentialSourceMode
    {
        This,
        RDM,
        PrivateVault,
        PrivateVaultSearchString
    }
}
