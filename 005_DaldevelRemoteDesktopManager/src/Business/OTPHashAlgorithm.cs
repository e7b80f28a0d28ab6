namespace Daldevel.RemoteDesktopManager.Business
{
    public enum OTPHashAlgorithm
    {
        SHA1,
        SHA256,
        SHA512
    }
}
