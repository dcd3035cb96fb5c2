using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>How the entries of a database data source are protected when stored (see DataSourceSettings.SecurityProviderName).</summary>
    public interface ISecurityProvider
    {
        string Name { get; }

        /// <summary>The name stored in the data source settings.</summary>
        string ProviderName { get; }

        string Decrypt(BaseConnectionDataSource dataSource, Guid connectionID, string data);

        string Encrypt(BaseConnectionDataSource dataSource, Guid connectionID, string data);

        /// <summary>Prepares the provider for the data source with its settings; false when it cannot be used.</summary>
        bool Initialize(BaseConnectionDataSource dataSource, string settings);
    }

    /// <summary>Entries are stored as they are.</summary>
    public class NoSecurityProvider : ISecurityProvider
    {
        public const string ProviderName = "None";

        public string Name => "None";

        string ISecurityProvider.ProviderName => ProviderName;

        public string Decrypt(BaseConnectionDataSource dataSource, Guid connectionID, string data)
        {
            return data;
        }

        public string Encrypt(BaseConnectionDataSource dataSource, Guid connectionID, string data)
        {
            return data;
        }

        public bool Initialize(BaseConnectionDataSource dataSource, string settings)
        {
            return true;
        }
    }

    /// <summary>
    /// Entries are stored encrypted with a key made from the entry id and the application's key, so that every user of
    /// the database can read them but the database alone does not show them. Data stored before (plain XML) is read as it is.
    /// </summary>
    public class DefaultSecurityProvider : ISecurityProvider
    {
        public const string ProviderName = "Default";

        private const string Marker = "RDMSP1:";
        private const string PassPhrase = "Daldevel.RemoteDesktopManager.DefaultSecurityProvider";

        public string Name => "Default";

        string ISecurityProvider.ProviderName => ProviderName;

        public string Decrypt(BaseConnectionDataSource dataSource, Guid connectionID, string data)
        {
            if (string.IsNullOrEmpty(data) || !data.StartsWith(Marker, StringComparison.Ordinal))
            {
                return data;
            }

            return Managers.EncryptionManager.DecryptWithSalt(data.Substring(Marker.Length), PassPhrase, connectionID.ToString());
        }

        public string Encrypt(BaseConnectionDataSource dataSource, Guid connectionID, string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return data;
            }

            return Marker + Managers.EncryptionManager.EncryptWithSalt(data, PassPhrase, connectionID.ToString());
        }

        public bool Initialize(BaseConnectionDataSource dataSource, string settings)
        {
            return true;
        }
    }
}

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Business;

    /// <summary>The security providers, and the one the current data source's settings name.</summary>
    public static class SecurityProviderManager
    {
        private static readonly ISecurityProvider[] providers = { new NoSecurityProvider(), new DefaultSecurityProvider() };
        private static ISecurityProvider current;

        public static ISecurityProvider Provider
        {
            get
            {
                if (current == null)
                {
                    string name = ServiceContainer.TryResolve<IConnectionService>()?.DataSourceSettings?.SecurityProviderName;
                    current = Find(name) ?? providers[0];
                }

                return current;
            }
        }

        public static ISecurityProvider[] Providers => providers.ToArray();

        /// <summary>Forgets the provider chosen, so that the next data source's settings choose again.</summary>
        public static void Clear()
        {
            current = null;
        }

        public static ISecurityProvider Find(string providerName)
        {
            return string.IsNullOrEmpty(providerName)
                ? null
                : providers.FirstOrDefault(p => string.Equals(p.ProviderName, providerName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
