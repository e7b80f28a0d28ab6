namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SSHPkcs1EncryptionType
    {
        None,
        Des
    }
}
