using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// An advanced search criterion on a date of the entry: the subclass says which date, the
    /// criterion's date filter the period it must fall in (a custom period goes from BeginDate to
    /// EndDate, either may be open). An entry without that date does not match.
    /// </summary>
    public abstract class SearchDateDescriptor : SearchDescriptor
    {
        public override bool IsIncluded(SearchItemData data, Connection connection)
        {
            DateTime? date = GetDate(connection);
            if (date == null)
            {
                return false;
            }

            DateTime value = date.Value.ToLocalTime();

            if (data.DateFilter == DateFilter.Custom || data.DateFilter == DateFilter.Manual)
            {
                return (data.BeginDate == null || value >= data.BeginDate.Value) && (data.EndDate == null || value <= data.EndDate.Value);
            }

            DateTime? startDate = data.DateFilter.GetStartDate();
            DateTime? endDate = data.DateFilter.GetEndDate();
            return (startDate == null || value >= startDate.Value) && (endDate == null || value < endDate.Value);
        }

        protected abstract DateTime? GetDate(Connection connection);
    }
}
