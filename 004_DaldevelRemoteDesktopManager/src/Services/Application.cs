using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The running application: its services' start and stop, the active client, and the tick
    /// that the managers count time by (one a second, on the main loop).
    /// </summary>
    public static class Application
    {
        private const uint TickInterval = 1000;

        private static uint tickSource;

        public static BaseClient ActiveClient { get; private set; }

        public static event Action<BaseClient> ClientStarted;

        public static event Action Tick;

        /// <summary>
        /// Registers the business services; call once, before the client is pushed.
        /// </summary>
        public static void Initialise()
        {
            ServiceInitializer.Initialize();
            ServiceMediator.DefaultInitialise();
            Daldevel.RemoteManagement.RemoteCommandDispatcherInitializer.Initialize();
            Tick += TickManager.Tick;
        }

        public static void PushClient(BaseClient client)
        {
            ActiveClient = client;
            ClientStarted?.Invoke(client);
        }

        /// <summary>
        /// Starts the services, then the two phases of the start with the command line's arguments:
        /// a command line that phase one runs to an exit code ends the process with it.
        /// </summary>
        public static void Run()
        {
            ServiceMediator.Run();

            var applicationService = Daldevel.RemoteDesktopManager.Kernel.Kernel.ApplicationService;
            var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            var exitCode = applicationService.InitializePhaseOne(args);
            if (exitCode.HasValue)
            {
                Environment.Exit(exitCode.Value);
            }

            applicationService.InitializePhaseTwo(args);

            tickSource = GLib.Timeout.Add(TickInterval, () =>
            {
                Tick?.Invoke();
                return true;
            });
        }

        public static void Shutdown()
        {
            if (tickSource != 0)
            {
                GLib.Source.Remove(tickSource);
                tickSource = 0;
            }

            ServiceMediator.Shutdown();
            Gtk.Application.Quit();
        }
    }
}
