using System;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>Host and port helpers the business classes share.</summary>
    public interface IBusinessHelperService
    {
        int ExtractPort(string host, int defaultPort);

        string TrimPort(string host);
    }

    /// <summary>Images of the business objects that the user interface draws.</summary>
    public interface IBusinessImageService
    {
        IImage GetRepositoryPrivateVaultImage(int size);
    }

    /// <summary>Error log of the business classes.</summary>
    public partial interface IBusinessLogService
    {
        void LogError(Exception exception);

        void LogError(string message, Exception exception = null);
    }

    /// <summary>Constants of the repositories (vaults) of a data source.</summary>
    public interface IBusinessRepositoryService
    {
        Guid NoneRepositoryID { get; }
    }

    /// <summary>Ask-and-tell the business classes need from the user interface.</summary>
    public interface IBusinessUIService
    {
        void ShowErrorMessage(string message);
    }

    /// <summary>Expands the variables ($HOST$, ...) of a text for an entry.</summary>
    public interface IBusinessVariableService
    {
        string ExpandVariables(string text, Connection connection);
    }

    /// <summary>Formats values (dates, sizes) as the user's settings want them.</summary>
    public interface IBusinessFormatService
    {
        string FormatDate(DateTime date);
    }

    /// <summary>Scores the strength of passwords.</summary>
    public interface IBusinessSecurityScoreService
    {
        int GetScore(string password);
    }

    /// <summary>Security checks of the current user on entries.</summary>
    public interface IBusinessSecurityService
    {
        bool AllowRevealPassword(Connection connection);
    }

    /// <summary>Credentials kept in the desktop's key ring (Secret Service).</summary>
    public interface IBusinessCredentialService
    {
        string GetPassword(string key);

        void SetPassword(string key, string password);
    }

    /// <summary>
    /// The services the business classes (data sources, type descriptors, managers) reach without knowing the
    /// program around them. Start-up sets them; until then (and for any left unset) the service registered in
    /// <see cref="ServiceContainer"/> for the same interface is used, and the helpers have a built-in default.
    /// </summary>
    public static class BusinessManager
    {
        private static IAddOnService addOnService;
        private static IApplicationService applicationService;
        private static ICertificateService certificateService;
        private static IConnectionService connectionService;
        private static IDataSourceService dataSourceService;
        private static IEncryptionService encryptionService;
        private static IBusinessHelperService helperService;
        private static ILocalizationService localizationService;
        private static IOpenedConnectionService openedConnectionService;
        private static IOptionService optionService;
        private static IProfileService profilerService;
        private static ISecurityProviderService securityProviderService;
        private static ISupportService supportService;

        public static IAddOnService AddOnService
        {
            get => addOnService ?? ServiceContainer.TryResolve<IAddOnService>();
            set => addOnService = value;
        }

        public static IApplicationService ApplicationService
        {
            get => applicationService ?? ServiceContainer.TryResolve<IApplicationService>();
            set => applicationService = value;
        }

        public static ICertificateService CertificateService
        {
            get => certificateService ?? ServiceContainer.TryResolve<ICertificateService>();
            set => certificateService = value;
        }

        public static IConnectionService ConnectionService
        {
            get => connectionService ?? ServiceContainer.TryResolve<IConnectionService>();
            set => connectionService = value;
        }

        public static IDataSourceService DataSourceService
        {
            get => dataSourceService ?? ServiceContainer.TryResolve<IDataSourceService>();
            set => dataSourceService = value;
        }

        public static IEncryptionService EncryptionService
        {
            get => encryptionService ?? ServiceContainer.TryResolve<IEncryptionService>();
            set => encryptionService = value;
        }

        public static IBusinessFormatService FormatService { get; set; }

        public static IBusinessHelperService HelperService
        {
            get => helperService ?? (helperService = new BusinessHelperService());
            set => helperService = value;
        }

        public static IBusinessImageService ImageService { get; set; }

        public static IBusinessCredentialService LinuxCredentialService { get; set; }

        public static ILocalizationService LocalizationService
        {
            get => localizationService ?? ServiceContainer.TryResolve<ILocalizationService>();
            set => localizationService = value;
        }

        public static IBusinessLogService LogService { get; set; }

        public static IOpenedConnectionService OpenedConnectionService
        {
            get => openedConnectionService ?? ServiceContainer.TryResolve<IOpenedConnectionService>();
            set => openedConnectionService = value;
        }

        public static IOptionService OptionService
        {
            get => optionService ?? ServiceContainer.TryResolve<IOptionService>();
            set => optionService = value;
        }

        public static IProfileService ProfilerService
        {
            get => profilerService ?? ServiceContainer.TryResolve<IProfileService>();
            set => profilerService = value;
        }

        public static IBusinessRepositoryService RepositoryService { get; set; }

        public static ISecurityProviderService SecurityProviderService
        {
            get => securityProviderService ?? ServiceContainer.TryResolve<ISecurityProviderService>();
            set => securityProviderService = value;
        }

        public static IBusinessSecurityScoreService SecurityScoreService { get; set; }

        public static IBusinessSecurityService SecurityService { get; set; }

        public static ISupportService SupportService
        {
            get => supportService ?? ServiceContainer.TryResolve<ISupportService>();
            set => supportService = value;
        }

        public static IBusinessUIService UIService { get; set; }

        public static IBusinessVariableService VariableService { get; set; }
    }

    /// <summary>The built-in host helpers: "host:port", "[v6]:port" and URLs.</summary>
    public class BusinessHelperService : IBusinessHelperService
    {
        public int ExtractPort(string host, int defaultPort)
        {
            int port = BusinessHelper.ExtractPort(host);
            return port > 0 ? port : defaultPort;
        }

        public string TrimPort(string host)
        {
            return BusinessHelper.TrimPort(host);
        }
    }
}
