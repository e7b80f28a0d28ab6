namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A country: its two-letter code and its name in the user's language.
    /// </summary>
    public class CountryInfo
    {
        public CountryInfo(string countryCode, string countryName)
        {
            CountryCode = countryCode;
            CountryName = countryName;
        }

        public string CountryCode { get; }

        public string CountryName { get; }

        public override string ToString()
        {
            return CountryName;
        }
    }
}
