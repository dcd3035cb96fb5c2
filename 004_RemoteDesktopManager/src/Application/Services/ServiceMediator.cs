/*
 * Coordinates startup. DefaultInitialise subscribes to Application.ClientStarted and registers the
 * connection-type services under their closed generic IBaseConnectionTypeService interfaces. Run
 * then raises OnStarting followed by OnStarted. All events are static, so a subscription lasts for
 * the life of the process unless it is removed.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class ServiceMediator
    {
        #region "Public EventHandler"
        public static event ServiceMediator.ServiceStartedHandler OnServiceStarted;
        public static event EventHandler OnStarted;
        public static event EventHandler OnStarting;
        #endregion

        /// <summary>
        /// Subscription happens before registration. Calling this twice attaches OnClientStarted
        /// twice and replaces or repeats the registrations, depending on how ServiceContainer
        /// handles an existing key.
        /// </summary>
        public static void DefaultInitialise()
        {
            Initialise();
            RegisterDefaultServices();
        }

        /// <summary>
        /// Both events fire synchronously in this order. Every OnStarting handler finishes before
        /// any OnStarted handler runs.
        /// </summary>
        public static void Run()
        {
            RaiseOnStarting();
            RaiseOnStarted();
        }

        public static void Shutdown()
        {
        }

        private static void DelayedInitialise()
        {
        }

        private static void Initialise()
        {
            Application.ClientStarted += OnClientStarted;
        }

        private static void OnClientStarted(BaseClient client)
        {
            DelayedInitialise();
        }

        /// <summary>
        /// The null check makes raising with no subscribers a no-op instead of a
        /// NullReferenceException.
        /// </summary>
        private static void RaiseOnServiceStarted(IService service)
        {
            if (OnServiceStarted != null)
            {
                OnServiceStarted(new ServiceStartedArgs(service));
            }
        }

        private static void RaiseOnStarted()
        {
            if (OnStarted != null)
            {
                // The sender is null because the raising class is static and has no instance to
                // pass.
                OnStarted(null, EventArgs.Empty);
            }
        }

        private static void RaiseOnStarting()
        {
            if (OnStarting != null)
            {
                OnStarting(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each key is a closed generic type, so IBaseConnectionTypeService&lt;ConnectionType,
        /// ...&gt; and IBaseConnectionTypeService&lt;DocumentConnectionType, ...&gt; are separate
        /// entries. Every line creates a new instance, distinct from any made in
        /// ServiceInitializer.
        /// </summary>
        private static void RegisterDefaultServices()
        {
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<ConnectionType, Business.ConnectionTypeDescriptor>), new ConnectionTypeService());
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<DocumentConnectionType, Business.DocumentTypeDescriptor>), new DocumentTypeService());
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<DataEntryConnectionType, Business.DataEntryConnectionTypeDescriptor>), new DataEntryConnectionTypeService());
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<GroupConnectionType, Business.GroupConnectionTypeDescriptor>), new GroupConnectionTypeService());
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<CredentialResolverConnectionType, Business.CredentialResolverConnectionTypeDescriptor>), new CredentialTypeService());
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<ContactConnectionType, Business.ContactTypeDescriptor>), new ContactTypeService());
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<SessionToolConnectionType, Business.SessionToolConnectionTypeDescriptor>), new SessionToolConnectionTypeService());
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<VPNApplication, Business.VPNTypeDescriptors.VPNTypeDescriptor>), new VPNService());
        }

        #region "Delegates"
        public delegate void ServiceStartedHandler(ServiceStartedArgs args);
        #endregion
    }

    /// <summary>
    /// Carries the started service to OnServiceStarted handlers. The reference is fixed at
    /// construction and can only be read afterwards.
    /// </summary>
    public class ServiceStartedArgs : EventArgs
    {
        private readonly IService service;

        public ServiceStartedArgs(IService theService)
        {
            service = theService;
        }

        public IService Service
        {
            get { return service; }
        }
    }
}
