namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A trigger of a scheduled task on a remote computer. Boundaries are date-time texts, and the
    /// repetition values are ISO 8601 durations (e.g. PT1H), as the task scheduler gives them.
    /// </summary>
    public class RemoteTaskTrigger
    {
        public short DaysInterval { get; set; }

        public TaskDaysOfMonth DaysOfMonth { get; set; }

        public TaskDaysOfWeek DaysOfWeek { get; set; }

        public string EndBoundary { get; set; }

        public TaskMonthsOfYear MonthsOfYear { get; set; }

        public string RepetitionDuration { get; set; }

        public string RepetitionInterval { get; set; }

        public bool RunOnLastDayOfMonth { get; set; }

        public bool RunOnLastWeekOfMonth { get; set; }

        public string StartBoundary { get; set; }

        /// <summary>
        /// The event query of an OnEvent trigger.
        /// </summary>
        public string Subscription { get; set; }

        public RemoteTaskTriggerType Type { get; set; }

        public TaskWeeksOfMonth WeeksOfMonth { get; set; }
    }
}
