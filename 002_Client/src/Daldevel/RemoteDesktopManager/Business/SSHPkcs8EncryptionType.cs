namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SSHPkcs8EncryptionType
    {
        Auto,
        Pbes2DesSha,
        Pbes2Aes128Sha,
        Pbes2Aes256Sha,
        Pbes2TripleDesSha
    }
}
