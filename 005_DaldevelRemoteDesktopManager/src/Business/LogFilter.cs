/*
 * Holds the filter settings for a log view as a serializable bag of optional criteria. The
 * constructor sets every text field to an empty string, which matches its DefaultValue(""), so
 * XmlSerializer leaves unused fields out of the XML. Nullable IDs and dates default to null. The
 * class itself has no filtering logic.
 */
using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class LogFilter
    {
        /// <summary>
        /// Text fields start empty rather than null, so code that reads them can compare strings
        /// without null checks, and unset fields equal their DefaultValue.
        /// </summary>
        public LogFilter()
        {
            Comment = string.Empty;
            GroupName = string.Empty;
            LoggedUserName = string.Empty;
            MachineName = string.Empty;
            Message = string.Empty;
            Prompt = string.Empty;
            ClosePrompt = string.Empty;
            UserName = string.Empty;
            FilterName = string.Empty;
            ConnectionName = string.Empty;
            RepositoryID = string.Empty;
            TicketNumber = string.Empty;
        }

        [System.ComponentModel.DefaultValue("")]
        public string ClosePrompt { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string Comment { get; set; }

        [System.ComponentModel.DefaultValue(null)]
        public Guid? ConnectionID { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string ConnectionName { get; set; }

        /// <summary>
        /// Sets which kind of time the date grid shows. The default, LocalDateTime, matches what a
        /// new instance holds, so the value is omitted from the XML unless it changes.
        /// </summary>
        [System.ComponentModel.DefaultValue(ConnectionLogGridDateKind.LocalDateTime)]
        public ConnectionLogGridDateKind DateKind { get; set; }

        /// <summary>
        /// Local and UTC bounds are kept as separate properties, each null when unset. Nothing here
        /// converts between them or keeps them in step.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public DateTime? EndDate { get; set; }
        [System.ComponentModel.DefaultValue(null)]
        public DateTime? EndDateUTC { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string FilterName { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string GroupName { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string LoggedUserName { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string MachineName { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string Message { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string Prompt { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string RepositoryID { get; set; }

        [System.ComponentModel.DefaultValue(null)]
        public DateTime? StartDate { get; set; }
        [System.ComponentModel.DefaultValue(null)]
        public DateTime? StartDateUTC { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string TicketNumber { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string UserName { get; set; }
    }
}
