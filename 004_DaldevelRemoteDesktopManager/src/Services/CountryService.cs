/*
 * Offers the country list and name-to-code conversions by forwarding to the static CountryManager;
 * Countries is read from the manager on every access, and nothing is stored here.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class CountryService : ICountryService
    {
        public SortableBindingList<CountryInfo> Countries
        {
            get
            {
                return RemoteDesktopManager.Managers.CountryManager.Countries;
            }
        }

        public string ServiceName => "CountryService";

        public string GetCountryCode(string countryName)
        {
            return RemoteDesktopManager.Managers.CountryManager.GetCountryCode(countryName);
        }

        public string GetCountryName(string countryCode)
        {
            return RemoteDesktopManager.Managers.CountryManager.GetCountryName(countryCode);
        }
    }
}
