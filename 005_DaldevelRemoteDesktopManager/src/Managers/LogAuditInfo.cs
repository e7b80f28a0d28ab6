using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Contains the information to send in an audit log (GUI to service)
    /// NOTE: BE VERY VERY CAREFUL if you refactor this class, or if you add/remove properties.
    ///		  The GUI-to-Service communication behavior is very sensitive to class changes!
    /// </summary>
    public class LogAuditInfo
	{
		#region ctor
	
		/// <summary>
		/// Both start stamps are taken from two separate clock reads, so they can differ by a few
		/// ticks; HandleException starts true.
		/// </summary>
		public LogAuditInfo(string dataSourceId, string repositoryId)
		{
			this.DataSourceID = dataSourceId;
			this.RepositoryID = repositoryId;
			this.StartDateTime = System.DateTime.Now;
			// Converting local Now to UTC gives the same instant as the local StartDateTime, only
			// expressed in UTC.
			this.StartDateTimeUtc = System.DateTime.Now.ToUniversalTime();
            HandleException = true;
		}

		public LogAuditInfo(string dataSourceId, string repositoryId, string message) : this(dataSourceId, repositoryId)
		{
			this.Message = message;
		}
		#endregion

		#region Prop
		public string Comment
		{
			get; set;
		}

		public string DataSourceID
		{
			get; private set;
		}

		public DateTime? EndDateTime
		{
			get; set;
		}

		public DateTime? EndDateTimeUtc
		{
			get; set;
		}

        /// <summary>
        /// Excluded from XML serialization, so the receiving side always sees the default value,
        /// not the caller's setting.
        /// </summary>
        [XmlIgnore]
        public bool HandleException
        {
            get; set;
        }

        public bool IsOffline
		{
			get; set;
		}

		public string Message
		{
			get; protected set;
		}

		public string Prompt
		{
			get; set;
		}

		public string RepositoryID
		{
			get; private set;
		}

		public System.DateTime StartDateTime
		{
			get; set;
		}

		public System.DateTime StartDateTimeUtc
		{
			get; set;
		}
		public string TicketNumber
		{
			get; set;
		}
		#endregion
		#region Methode
		/// <summary>
		/// Appends the private-entry marker only when the entry is private and the message is
		/// non-empty; null or empty passes through unchanged.
		/// </summary>
		protected string FormatMessage(string message, Connection connection)
		{
			if (connection != null && connection.IsPrivate && !string.IsNullOrEmpty(message))
			{
				// For example "Edited" on a private entry becomes "Edited (<private marker
				// text>)".
				return string.Format("{0} ({1})", message, BusinessResources.LogMessage_IsPrivateConnection); 
			}

			return message;
		}
		#endregion

	}
}
