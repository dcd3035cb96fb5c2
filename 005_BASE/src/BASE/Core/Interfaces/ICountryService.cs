using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The countries (passport and contact entries).</summary>
    public interface ICountryService : IService
    {
        /// <summary>
        /// CountryService gives CountryManager's list.
        /// </summary>
        CountryInfo[] Countries { get; }
    }
}
