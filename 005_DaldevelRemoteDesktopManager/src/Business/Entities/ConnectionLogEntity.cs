using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A line of the activity log of an entry: who opened or closed it, when and from where.
    /// </summary>
    public class ConnectionLogEntity
    {
        public string ActiveTimeText { get; set; }

        public int? ActivityDuration { get; set; }

        public string Application { get; set; }

        public bool CanModify { get; set; }

        public int? CloseMode { get; set; }

        public string ClosePrompt { get; set; }

        public string Comment { get; set; }

        public Guid? ConnectionID { get; set; }

        public string ConnectionName { get; set; }

        public string ConnectionTypeName { get; set; }

        public string ConnectionUsername { get; set; }

        public double? Cost { get; set; }

        public string Data { get; set; }

        public string DurationText { get; set; }

        public DateTime? EndDateTime { get; set; }

        public DateTime? EndDateTimeUTC { get; set; }

        public string GroupName { get; set; }

        public string HostName { get; set; }

        public Guid ID { get; set; }

        public bool? IsEmbedded { get; set; }

        public bool IsPrivate { get; set; }

        public string LoggedUserName { get; set; }

        public string MachineName { get; set; }

        public string ManualClosedBy { get; set; }

        public DateTime? ManualEndDateTime { get; set; }

        public string Message { get; set; }

        public int? MessageType { get; set; }

        public int? OpenMode { get; set; }

        public Guid PrivateUserID { get; set; }

        public string Prompt { get; set; }

        public Guid RepositoryID { get; set; }

        public Guid? SecurityGroup { get; set; }

        public DateTime? StartDateTime { get; set; }

        public DateTime? StartDateTimeUTC { get; set; }

        public string Status { get; set; }

        public bool? SupportClose { get; set; }

        public string TicketNumber { get; set; }

        public string Username { get; set; }

        public string Version { get; set; }

        public string ActiveTime { get; set; }

        public string RecordingID { get; set; }
    }
}
