using System;
using System.Data;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The recordings of one session, summed: when it started and how long it was recorded.
    /// </summary>
    public class SessionRecordingEpisodeEntity
    {
        public Guid ConnectionID { get; set; }

        public Guid ConnectionLogID { get; set; }

        public DateTime CreationDate { get; set; }

        public int Duration { get; set; }

        public SessionRecordingType RecordingType { get; set; }

        public void FromDataRow(DataRow row)
        {
            ConnectionID = DataRowHelper.GetGuidField(row, "ConnectionID");
            ConnectionLogID = DataRowHelper.GetGuidField(row, "ConnectionLogID");
            RecordingType = (SessionRecordingType)DataRowHelper.GetIntField(row, "RecordingType", 0);
            CreationDate = DataRowHelper.GetDateTimeField(row, "CreationDate");
            Duration = DataRowHelper.GetIntField(row, "Duration", 0);
        }
    }
}
