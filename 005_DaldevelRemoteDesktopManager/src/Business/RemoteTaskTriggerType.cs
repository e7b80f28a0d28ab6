namespace Daldevel.RemoteDesktopManager.Business
{
    public enum RemoteTaskTriggerType
    {
        OnEvent,
        OnTimeOnly,
        Daily,
        Weekly,
        Monthly,
        MonthlyDOW,
        OnIdle,
        AtStartup,
        AtLogon
    }
}
