/*
 * Immutable pair of a country code and a country name; its display text is the name.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A country: its ISO 3166 two-letter code and its name.</summary>
    public class CountryInfo
    {
        /// <summary>
        /// Both values are stored as given; neither is checked for null.
        /// </summary>
        public CountryInfo(string countryCode, string countryName)
        {
            this.CountryCode = countryCode;
            this.CountryName = countryName;
        }

        public string CountryCode { get; }

        public string CountryName { get; }

        public override string ToString()
        {
            return this.CountryName;
        }
    }
}
