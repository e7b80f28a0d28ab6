namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A VPN type that entries can use, as the client's services hand it on.
    /// </summary>
    public interface IVPNTypeDescriptor
    {
    }
}
