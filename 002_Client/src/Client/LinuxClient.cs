using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Client
{
    /// <summary>
    /// The program's client on Linux: the main application's descriptor, the client's services,
    /// and the main window, opened once the services have started.
    /// </summary>
    public class LinuxClient : BaseLinuxClient
    {
        public override ApplicationDescriptor ApplicationDescriptor { get; } = new RemoteDesktopManagerDescriptor();

        protected override void OnRegisterServices()
        {
            Daldevel.RemoteDesktopManager.ServiceInitializer.Initialize();
            ServiceMediator.OnStarted += (sender, args) => ShowMainWindow();
        }

        private static void ShowMainWindow()
        {
            new MainWindow().ShowAll();

            // The vault view is the main window's first view: it holds the entries that the
            // default data source loads next.
            UIManager.ViewMode = ViewMode.All;
        }
    }
}
