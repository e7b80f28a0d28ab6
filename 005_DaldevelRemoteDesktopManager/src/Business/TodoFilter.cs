/*
 * Serializable criteria for listing to-do items, where null properties and empty arrays mean no
 * criterion. IsEmpty reports whether any criterion is set. IncludeDeleted is worked out from
 * Status.
 */
using System;
using System.Xml.Serialization;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class TodoFilter
    {
        /// <summary>
        /// Cache for IncludeDeleted: null until the getter first runs, then fixed.
        /// </summary>
        private bool? includeDeleted;

        public bool? Active { get; set; }
        public Guid? ConnectionID { get; set; }
        public DateTime? CreationEndDateTime { get; set; }
        public DateTime? CreationStartDateTime { get; set; }
        public DateTime? DueEndDateTime { get; set; }
        public DateTime? DueStartDateTime { get; set; }

        public bool IncludeDeleted
        {
            get
            {
                if (includeDeleted.HasValue)
                {
                    return includeDeleted.Value;
                }

                // Worked out once: false for a null or empty Status, true when Status contains
                // Deleted. Changing Status after the first read leaves the cached result as it
                // was.
                includeDeleted = false;

                if (Status.IsNullOrEmpty())
                {
                    return includeDeleted.Value;
                }

                foreach (var status in Status)
                {
                    if (status == TodoStatus.Deleted)
                    {
                        includeDeleted = true;
                        break;
                    }
                }

                return includeDeleted.Value;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // True only when every criterion is unset. A non-null but zero-length UserInfoID
                // or Status array also counts as unset.
                return this.TodoID == null && this.ConnectionID == null && (this.UserInfoID == null || this.UserInfoID.Length == 0) &&
                    (this.Status == null || this.Status.Length == 0) && (this.ConnectionID == null && this.ConnectionID == null) && (this.DueStartDateTime == null && this.DueEndDateTime == null) && (this.CreationStartDateTime == null && this.CreationEndDateTime == null) && (!this.Active.HasValue);
            }
        }

        public TodoStatus[] Status { get; set; }

        public Guid? TodoID { get; set; }
        public Guid[] UserInfoID { get; set; }
    }
}
