namespace Daldevel.RemoteDesktopManager.Business.Helpers.ScreenConnect
{
    public enum ScreenConnectSessionGroup
    {
        Sessions,
        Meetings,
        Machines
    }
}
