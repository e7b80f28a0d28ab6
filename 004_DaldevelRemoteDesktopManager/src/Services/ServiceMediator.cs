/*
 * Coordinates startup through static members: DefaultInitialise subscribes to the application's
 * client-started event and registers the generic connection type services, and Run then raises the
 * starting and started events in that order. All events and handlers are static, so subscriptions
 * last for the life of the process. ServiceStartedArgs carries the service reported with a
 * service-started notification.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public delegate void ServiceStartedHandler(ServiceStartedArgs e);

    public class ServiceMediator
    {
        /// <summary>
        /// Calling this more than once adds the client-started handler again, so it then runs once
        /// per subscription, and it also registers new service instances again.
        /// </summary>
        public static void DefaultInitialise()
        {
            Initialise();
            RegisterDefaultServices();
        }

        public static void Run()
        {
            // Both events are raised synchronously on the calling thread in this order, so every
            // OnStarting subscriber finishes before any OnStarted subscriber runs.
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

        #region Events

        public static event ServiceStartedHandler OnServiceStarted;

        private static void RaiseOnServiceStarted(IService service)
        {
            if (OnServiceStarted != null)
                OnServiceStarted(new ServiceStartedArgs(service));
        }

        public static event EventHandler OnStarted;

        private static void RaiseOnStarted()
        {
            // Handlers receive a null sender because the events are raised from static methods
            // with no owning instance.
            if (OnStarted != null) OnStarted(null, EventArgs.Empty);
        }

        public static event EventHandler OnStarting;

        private static void RaiseOnStarting()
        {
            if (OnStarting != null) OnStarting(null, EventArgs.Empty);
        }

        private static void RegisterDefaultServices()
        {
            // Each key closes the generic IBaseConnectionTypeService over a connection kind and
            // its descriptor type; for example, IBaseConnectionTypeService<VPNApplication,
            // VPNTypeDescriptor> is paired with the VPNService created on the last line.
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<ConnectionType, Business.ConnectionTypeDescriptor>), new ConnectionTypeService());
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<DocumentConnectionType, Business.DocumentTypeDescriptor>), new DocumentTypeService());
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<DataEntryConnectionType, Business.DataEntryConnectionTypeDescriptor>), new DataEntryConnectionTypeService());
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<GroupConnectionType, Business.GroupConnectionTypeDescriptor>), new GroupConnectionTypeService());
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<CredentialResolverConnectionType, Business.CredentialResolverConnectionTypeDescriptor>), new CredentialTypeService());
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<ContactConnectionType, Business.ContactTypeDescriptor>), new ContactTypeService());
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<SessionToolConnectionType, Business.SessionToolConnectionTypeDescriptor>), new SessionToolConnectionTypeService());
            ServiceContainer.Register(typeof(IBaseConnectionTypeService<VPNApplication, Business.VPNTypeDescriptors.VPNTypeDescriptor>), new VPNService());

        }
        #endregion
    }



    public class ServiceStartedArgs : EventArgs
    {
        private readonly IService service;

        public ServiceStartedArgs(IService theService)
        {
            service = theService;
        }

        public IService Service { get { return service; } }
    }
}
