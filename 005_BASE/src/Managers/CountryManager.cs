/*
 * Builds, once, a list of countries from the specific cultures installed on the machine, sorted by
 * English name, and looks countries up by two-letter code. LoadCountries turns each culture's
 * region into a CountryInfo, and the lazy field caches the result, so Countries and Find share one
 * array for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The countries known to the system's cultures, by name.</summary>
    public static class CountryManager
    {
        /// <summary>
        /// Lazy runs LoadCountries on first use only, and by default lets just one thread run it.
        /// </summary>
        private static readonly Lazy<CountryInfo[]> countries = new Lazy<CountryInfo[]>(LoadCountries);

        public static CountryInfo[] Countries => countries.Value;

        public static CountryInfo Find(string countryCode)
        {
            // The code is matched without regard to case; null comes back when no country has the
            // code.
            return Countries.FirstOrDefault(c => string.Equals(c.CountryCode, countryCode, StringComparison.OrdinalIgnoreCase));
        }

        private static CountryInfo[] LoadCountries()
        {
            var byCode = new Dictionary<string, CountryInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                try
                {
                    var region = new RegionInfo(culture.Name);
                    string code = region.TwoLetterISORegionName;
                    // Several cultures share a region (en-US and es-US both give US), and
                    // ContainsKey keeps only the first one met. Only codes of two letters pass the
                    // check.
                    if (code.Length == 2 && char.IsLetter(code[0]) && char.IsLetter(code[1]) && !byCode.ContainsKey(code))
                    {
                        byCode[code] = new CountryInfo(code.ToUpperInvariant(), region.EnglishName);
                    }
                }
                catch (ArgumentException)
                {
                    // A culture without a region.
                }
            }

            // The sort uses the current culture's rules, so the order can differ between machines.
            return byCode.Values.OrderBy(c => c.CountryName, StringComparer.CurrentCultureIgnoreCase).ToArray();
        }
    }
}
