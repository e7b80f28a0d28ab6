/*
 * Exposes a sortable bindable list of CountryInfo and converts between country names and country
 * codes in both directions.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ICountryService : IService
    {
        SortableBindingList<CountryInfo> Countries { get; }
        string GetCountryCode(string countryName);
        string GetCountryName(string countryCode);
    }
}
