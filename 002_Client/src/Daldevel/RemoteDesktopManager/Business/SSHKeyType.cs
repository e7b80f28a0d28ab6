namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SSHKeyType
    {
        RSA,
        ECDSA,
        DSA,
        ED25519
    }
}
