using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The countries (see <see cref="CountryManager"/>).</summary>
    public class CountryService : ICountryService
    {
        /// <summary>
        /// nameof keeps the service name in step with the class name.
        /// </summary>
        public string ServiceName => nameof(CountryService);

        public CountryInfo[] Countries => CountryManager.Countries;
    }
}
