using Daldevel.RemoteDesktopManager;

namespace Client
{
    /// <summary>
    /// The program's client on Linux: the main application's descriptor and the client's services.
    /// </summary>
    public class LinuxClient : BaseLinuxClient
    {
        public override ApplicationDescriptor ApplicationDescriptor { get; } = new RemoteDesktopManagerDescriptor();

        protected override void OnRegisterServices()
        {
            ServiceInitializer.Initialize();
        }
    }
}
