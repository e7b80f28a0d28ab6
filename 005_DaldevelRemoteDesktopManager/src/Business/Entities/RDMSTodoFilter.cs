namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    using System;

    /// <summary>
    /// Todo filter as sent to the server (copied from a TodoFilter). Unset (null) fields do not
    /// narrow the query; Status holds TodoStatus values as integers.
    /// </summary>
    public class RDMSTodoFilter
    {
        public bool? Active { get; set; }

        public Guid? ConnectionID { get; set; }

        public DateTime? CreationEndDateTime { get; set; }

        public DateTime? CreationStartDateTime { get; set; }

        public DateTime? DueEndDateTime { get; set; }

        public DateTime? DueStartDateTime { get; set; }

        public int[] Status { get; set; }

        public Guid? TodoID { get; set; }

        public Guid[] UserInfoIDs { get; set; }
    }
}
