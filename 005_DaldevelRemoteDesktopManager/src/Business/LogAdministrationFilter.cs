using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Which administration log entries to list; a criterion left null or empty does not filter.
    /// </summary>
    [Serializable]
    public class LogAdministrationFilter
    {
        public DateTime? EndDate { get; set; }

        public DateTime? EndDateUTC { get; set; }

        public string LoggedUserName { get; set; }

        public string MachineName { get; set; }

        public string Message { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? StartDateUTC { get; set; }

        public string TicketNumber { get; set; }

        public string UserName { get; set; }
    }
}
