namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// When an entry may be used: on which days (SelectedDayOfWeek holds the chosen days as
    /// flags) and between which hours (start and end times as text, empty for none).
    /// </summary>
    public class TimeBasedUsageSettings
    {
        public int SelectedDayOfWeek { get; set; }

        public TimeBasedConnectionUsageDays TimeBasedUsageDays { get; set; }

        public string TimeBasedUsageEndTime { get; set; }

        public TimeBasedConnectionUsageHours TimeBasedUsageHours { get; set; }

        public string TimeBasedUsageStartTime { get; set; }
    }
}
