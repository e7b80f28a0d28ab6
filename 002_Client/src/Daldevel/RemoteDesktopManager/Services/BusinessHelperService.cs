using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Host, port and date helpers of BusinessHelper as the business layer asks for them
    /// (BusinessManager.HelperService).
    /// </summary>
    public class BusinessHelperService
    {
        public string BuildHost(string host, int port)
        {
            return BusinessHelper.BuildHost(host, port);
        }

        public int ExtractPort(string address, int defaultValue = -1)
        {
            return BusinessHelper.ExtractPort(address, defaultValue);
        }

        public DateTime? GetEndDate(DateFilter dateFilter, DateTime? customEndDateTime = null)
        {
            return BusinessHelper.GetEndDate(dateFilter, customEndDateTime);
        }

        public DateTime? GetStartDate(DateFilter dateFilter, DateTime? customStartDate = null)
        {
            return BusinessHelper.GetStartDate(dateFilter, customStartDate);
        }

        public string TrimPort(string address)
        {
            return BusinessHelper.TrimPort(address);
        }
    }
}
