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
            // The program runs outside any designer from here on.
            ApplicationManager.DesignMode = false;
            ServiceInitializer.Initialize();
            ServiceMediator.DefaultInitialise();
            Daldevel.RemoteManagement.RemoteCommandDispatcherInitializer.Initialize();
            Tick += TickManager.Tick;
            LogManager.Initialize();
            // An exception in a GTK handler is handled as the program's own errors are, and the
            // program goes on.
            GLib.ExceptionManager.UnhandledException += args =>
            {
                args.ExitApplication = false;
                var exception = args.ExceptionObject as Exception;
                exception = exception is System.Reflection.TargetInvocationException ? exception.InnerException : exception;
                if (exception != null && !LogManager.LogError(exception))
                {
                    Daldevel.RemoteDesktopManager.Kernel.Kernel.UIService.ShowErrorDetailMessage(exception);
                }
            };
        }

        public static void PushClient(BaseClient client)
        {
            ActiveClient = client;
            ClientStarted?.Invoke(client);
        }

        /// <summary>
        /// Runs the start's first phase (translations, options; a command line that it runs to an
        /// exit code ends the process with it), starts the services (the client opens its main
        /// window when they have started), then the second phase (the default data source).
        /// </summary>
        public static void Run(string[] args)
        {
            var applicationService = Daldevel.RemoteDesktopManager.Kernel.Kernel.ApplicationService;
            var exitCode = applicationService.InitializePhaseOne(args);
            if (exitCode.HasValue)
            {
                Environment.Exit(exitCode.Value);
            }

            ServiceMediator.Run();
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
            HttpBrowserLinkerManager.Stop();
            Gtk.Application.Quit();
        }
    }
}
