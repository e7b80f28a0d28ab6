namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TemporaryAccessDurationLength
    {
        Undetermined,
        ThirtyMinutes,
        OneHour,
        ThreeHours,
        OneDay,
        ThreeDays,
        SevenDays
    }
}
