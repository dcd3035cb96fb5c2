/*
 * Wires the client's service implementations together at startup. Initialize registers one new
 * instance per service interface in ServiceContainer, then fills BusinessManager's static service
 * properties. Until Initialize has run, ServiceContainer holds none of these registrations and
 * BusinessManager's service properties are not set by this code.
 */
namespace Daldevel.RemoteDesktopManager
{
    using Core;
    using Core.Graphics;
    using Daldevel.RemoteDesktopManager.Services;
    using Managers;
    using Client;
    using Daldevel.RemoteDesktopManager.Business;
    using UIService = Client.GtkUIService;

    public static class ServiceInitializer
    {
        public static void Initialize()
        {
            ServiceContainer.Register(typeof(IActionService), new ActionService());
            // Through the UIService alias, IUIService is bound to Client.GtkUIService.
            ServiceContainer.Register(typeof(IUIService), new UIService());
            ServiceContainer.Register(typeof(IEmbeddedViewService), new EmbeddedViewService());
            ServiceContainer.Register(typeof(IImageUtilsService), new ImageUtilsService());
            ServiceContainer.Register(typeof(IAzureAuthService), new AzureAuthService());
            ServiceContainer.Register(typeof(IScreenHelperService), new ScreenHelperService());
            ServiceContainer.Register(typeof(ILucidService), new LucidService());
            ServiceContainer.Register(typeof(ITemporaryAccessService), new TemporaryAccessService());
            // The bitmap factory is written with its full namespace, Daldevel.Graphics, so it is
            // not confused with a type of the same name brought in by the usings above.
            ServiceContainer.Register(typeof(IBitmapWrapperFactory), new Daldevel.Graphics.BitmapWrapperFactory());
            ServiceContainer.Register(typeof(IConnectorFactory), new ConnectorFactory());
            ServiceContainer.Register(typeof(ITerminalScriptService), new TerminalScriptService());
            // Runs after every ServiceContainer registration, so the business-layer services are
            // set up last.
            RegisterBusinessManagerServices();
        }

        static private void RegisterBusinessManagerServices()
        {
            // One BusinessSecurityService instance is assigned to both EncryptionService and
            // SecurityService. The two properties therefore share one object and any state it
            // holds.
            var securityService = new BusinessSecurityService();
            BusinessManager.AddOnService = new BusinessAddOnService();
            BusinessManager.ApplicationService = new BusinessApplicationService();
            BusinessManager.CertificateService = new BusinessCertificateService();
            BusinessManager.ConnectionService = new BusinessConnectionService();
            BusinessManager.DataSourceService = new BusinessDataSourceService();
            BusinessManager.EncryptionService = securityService;
            BusinessManager.FormatService = new BusinessFormatService();
            BusinessManager.ImageService = new BusinessImageService();
            BusinessManager.LocalizationService = new BusinessLocalizationService();
            BusinessManager.LogService = new BusinessLogService();
            BusinessManager.OpenedConnectionService = new BusinessOpenedConnectionService();
            BusinessManager.OptionService = new BusinessOptionService();
            BusinessManager.ProfilerService = new BusinessProfilerService();
            BusinessManager.RepositoryService = new BusinessRepositoryService();
            BusinessManager.SecurityProviderService = new BusinessSecurityProviderService();
            BusinessManager.SecurityScoreService = new BusinessSecurityScoreService();
            BusinessManager.SecurityService = securityService;
            BusinessManager.UIService = new BusinessUIService();
            BusinessManager.VariableService = new BusinessVariableService();
            BusinessManager.SupportService = new BusinessSupportService();
            BusinessManager.LinuxCredentialService = new LinuxCredentialService();

            // The SVG converter comes from the SvgConverterService type nested in ImageManager and
            // is stored on ImageResources, not on BusinessManager.
            ImageResources.SvgConverterService = new ImageManager.SvgConverterService();

        }
    }
}
