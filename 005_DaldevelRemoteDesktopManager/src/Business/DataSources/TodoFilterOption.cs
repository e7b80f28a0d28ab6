using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable]
    public class TodoFilterOption
    {
        public TodoFilterOption()
        {
            // Matches the DefaultValue attribute, so a value left at Automatic is not written out.
            this.DueDateFilter = DateFilter.Automatic;
        }

        [DefaultValue(false)]
        public bool AutoRefreshChecked { get; set; }

        [DefaultValue(false)]
        public bool DueDateChecked { get; set; }

        [DefaultValue(DateFilter.Automatic)]
        public DateFilter DueDateFilter { get; set; }

        public DateTime? DueEndDateTime { get; set; }

        public DateTime? DueStartDateTime { get; set; }

        public TodoStatus[] Status { get; set; }

        [DefaultValue(false)]
        public bool StatusChecked { get; set; }

        public Guid[] UserInfoID { get; set; }

        [DefaultValue(false)]
        public bool UserInfoIDChecked { get; set; }

        public TodoFilter AsTodoFilter()
        {
            var todoFilter = new TodoFilter();

            if (this.StatusChecked)
            {
                todoFilter.Status = this.Status;
            }

            if (this.DueDateChecked)
            {
                if (this.DueDateFilter == DateFilter.Manual)
                {
                    if (this.DueStartDateTime.HasValue)
                    {
                        todoFilter.DueStartDateTime = DateUtils.GetStartOfDay(this.DueStartDateTime.Value);
                    }
                    if (this.DueEndDateTime.HasValue)
                    {
                        todoFilter.DueEndDateTime = DateUtils.GetEndOfDay(this.DueEndDateTime.Value);
                    }
                }
                else
                {
                    // A missing start or end from the helper becomes default(DateTime) through
                    // GetValueOrDefault before rounding to the day.
                    todoFilter.DueStartDateTime = DateUtils.GetStartOfDay(BusinessManager.HelperService.GetStartDate(this.DueDateFilter).GetValueOrDefault());
                    todoFilter.DueEndDateTime = DateUtils.GetEndOfDay(BusinessManager.HelperService.GetEndDate(this.DueDateFilter).GetValueOrDefault());
                }
            }

            if (this.UserInfoIDChecked)
            {
                todoFilter.UserInfoID = this.UserInfoID;
            }

            return todoFilter;
        }

        public bool ShouldSerializeDueEndDateTime()
        {
            return this.DueEndDateTime.HasValue;
        }

        public bool ShouldSerializeDueStartDateTime()
        {
            return this.DueStartDateTime.HasValue;
        }

        /// <summary>
        /// Null and empty arrays are both omitted from serialization.
        /// </summary>
        public bool ShouldSerializeStatus()
        {
            return (this.Status != null) && (this.Status.Length > 0);
        }

        public bool ShouldSerializeUserInfoID()
        {
            return (this.UserInfoID != null) && (this.UserInfoID.Length > 0);
        }
    }
}
