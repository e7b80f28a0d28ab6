namespace Daldevel.RemoteDesktopManager.Business.Connections.Attributes
{
    public enum SensitivePropertyType
    {
        Normal,
        Password
    }
}
