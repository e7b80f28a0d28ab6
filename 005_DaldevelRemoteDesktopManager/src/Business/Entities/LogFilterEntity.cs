namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    using System;

    /// <summary>
    /// Connection log filter as sent to the server (copied from a LogFilter).
    /// Unset (null) fields do not narrow the query.
    /// </summary>
    public class LogFilterEntity
    {
        public string ClosePrompt { get; set; }

        public string Comment { get; set; }

        public Guid? ConnectionId { get; set; }

        public string ConnectionName { get; set; }

        public DateTime? EndDate { get; set; }

        public DateTime? EndDateUTC { get; set; }

        public string GroupName { get; set; }

        public string LoggedUserName { get; set; }

        public string MachineName { get; set; }

        public string Message { get; set; }

        public string Prompt { get; set; }

        public Guid? RepositoryID { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? StartDateUTC { get; set; }

        public string TicketNumber { get; set; }

        public string UserName { get; set; }
    }
}
