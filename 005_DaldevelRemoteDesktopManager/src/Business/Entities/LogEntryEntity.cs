using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A connection log entry as the online service stores it.
    /// </summary>
    public class LogEntryEntity
    {
        public int? ActivityDuration { get; set; }

        public int? CloseMode { get; set; }

        public string ClosePrompt { get; set; }

        public string Comment { get; set; }

        public Guid ConnectionID { get; set; }

        public string ConnectionName { get; set; }

        public string ConnectionTypeName { get; set; }

        public double? Cost { get; set; }

        public string Data { get; set; }

        public DateTime? EndDateTime { get; set; }

        public string GroupName { get; set; }

        public string HostName { get; set; }

        public Guid ID { get; set; }

        public bool? IsEmbedded { get; set; }

        public string MachineName { get; set; }

        public string Message { get; set; }

        public ConnectionLogMessage MessageType { get; set; }

        public int? OpenMode { get; set; }

        public string Prompt { get; set; }

        public string SecurityGroup { get; set; }

        public DateTime StartDateTime { get; set; }

        public string Status { get; set; }

        public bool? SupportClose { get; set; }

        public string TicketNumber { get; set; }

        public string UserName { get; set; }
    }
}
