namespace Daldevel.RemoteDesktopManager.Services
{
    public static partial class ServiceInitializer
    {
        /// <summary>
        /// The services the program reaches through Kernel that <see cref="Initialize"/> does not list: registered
        /// once, before <see cref="Initialize"/> runs, so that calling it registers every service of the core.
        /// </summary>
        static ServiceInitializer()
        {
            // Each interface gets one shared instance. The static constructor runs once, before
            // the type's first use.
            ServiceContainer.Register(typeof(IAuthenticationService), new AuthenticationService());
            ServiceContainer.Register(typeof(ICredentialService), new CredentialService());
            ServiceContainer.Register(typeof(IPingService), new PingService());
            ServiceContainer.Register(typeof(IPortService), new PortService());
            ServiceContainer.Register(typeof(IPasswordStrengthService), new PasswordStrengthService());
        }
    }
}
