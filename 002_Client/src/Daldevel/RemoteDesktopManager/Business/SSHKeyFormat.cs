namespace Daldevel.RemoteDesktopManager.Business
{
    public enum SSHKeyFormat
    {
        TraditionalOpenSsh,
        Pkcs8,
        TraditionalPkcs1,
        Putty
    }
}
