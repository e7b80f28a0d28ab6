/*
 * Serializable criteria for listing session recordings, where each null property means that
 * criterion is unset. It has no constructor, so RepositoryID starts null.
 */
using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class SessionRecordingFilter
    {
        [System.ComponentModel.DefaultValue(null)]
        public Guid? ConnectionID { get; set; }

        [System.ComponentModel.DefaultValue(null)]
        public DateTime? EndDate { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string RepositoryID { get; set; }

        [System.ComponentModel.DefaultValue(null)]
        public DateTime? StartDate { get; set; }
    }
}
