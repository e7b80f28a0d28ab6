namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IBusinessSecurityProviderService
    {
        void EncryptPassphraseFiles(bool oldApplicationPasswordEncrypt);
    }
}
