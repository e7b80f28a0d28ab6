namespace Daldevel.RemoteDesktopManager.Business
{
    public enum JumpLogType
    {
        Direct,
        OpenedInfo,
        ClosedInfo
    }
}
