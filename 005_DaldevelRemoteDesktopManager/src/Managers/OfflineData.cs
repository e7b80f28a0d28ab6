using System;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// A log event recorded while offline, kept in an encrypted file until it can be sent to the
    /// data source. The entry itself is kept by its ID and found again when the event is replayed.
    /// </summary>
    [Serializable]
    public class OfflineData
    {
        public OfflineData()
        {
        }

        public OfflineData(LogConnectionInfoType logType)
        {
            LogType = logType;
        }

        public int? ActiveTime { get; set; }

        public LogConnectionClosedMode CloseMode { get; set; }

        public string ClosePrompt { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// The entry of ConnectionID in the current data source; null when it is no longer there.
        /// </summary>
        [XmlIgnore]
        public Connection Connection
        {
            get
            {
                if (string.IsNullOrEmpty(ConnectionID) || !Guid.TryParse(ConnectionID, out var id))
                {
                    return null;
                }

                return EngineCurrencyManager.DataSourceEngine?.FindConnection(id);
            }
        }

        public string ConnectionID { get; set; }

        public string DataSourceID { get; set; }

        public DateTime EndDateTime { get; set; }

        public DateTime EndDateTimeUtc { get; set; }

        public bool IsEmbedded { get; set; }

        public LogConnectionInfoType LogType { get; set; }

        public string Message { get; set; }

        public OpenConnectionMode OpenConnectionMode { get; set; }

        public string Prompt { get; set; }

        public string RepositoryID { get; set; }

        public string ResultID { get; set; }

        /// <summary>
        /// ResultID as a GUID; null when it is empty or not a GUID.
        /// </summary>
        [XmlIgnore]
        public Guid? ResultIDAsGuid => Guid.TryParse(ResultID, out var id) ? id : null;

        public DateTime StartDateTime { get; set; }

        public DateTime StartDateTimeUtc { get; set; }

        public bool SupportClose { get; set; }
    }
}
