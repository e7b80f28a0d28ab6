using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Application service. It forwards to the static ApplicationManager and the managers that
    /// hold each value.
    /// </summary>
    public class ApplicationService : IApplicationService
    {
        public string ApplicationName => ApplicationManager.ApplicationName;

        public IApplicationDescriptor Descriptor => ApplicationManager.Descriptor;

        public bool Is64Bit => ApplicationManager.Is64Bit;

        public bool IsInternetConnected => NetworkHelper.IsInternetConnected;

        public bool IsProfileEnabled => ProfileManager.IsEnabled;

        public bool IsRemoteDesktopManager => ApplicationManager.IsRemoteDesktopManager;

        public string MemoryUsageText => ApplicationManager.MemoryUsageText;

        public string RunningSinceText => ApplicationManager.RunningSinceText;

        public string ServiceName => "ApplicationService";

        /// <summary>
        /// AppleScript runs only on macOS; this client runs on Linux.
        /// </summary>
        public bool SupportAppleScript => false;

        public string Version => ApplicationManager.Version;

        public void DoEvents()
        {
            ApplicationManager.DoEvents();
        }

        public void Exit()
        {
            ApplicationManager.Exit();
        }

        public bool ForceExit(bool doExit = true, bool unattended = false, bool saveOpenedConnections = true, bool saveOptions = true)
        {
            return ApplicationManager.ForceExit(doExit, unattended, saveOpenedConnections, saveOptions);
        }

        /// <summary>
        /// First phase of the start, before any window: translations and options, then the
        /// command line. Returns the exit code when the command line was handled in console mode
        /// (the program then ends), or null to go on.
        /// </summary>
        public int? InitializePhaseOne(string[] args)
        {
            LocalizationManager.Initialize();
            OptionManager.LoadOptions();

            return args.Length == 0 ? null : ConsoleManager.Run(args);
        }

        /// <summary>
        /// Second phase of the start: opens the data source that the command line or an rdm://
        /// link named (AutoOpenManager), else the default one, loads its entries into the main
        /// window's tree, then opens or selects the entries they named and applies their filter.
        /// </summary>
        public void InitializePhaseTwo(string[] args)
        {
            var dataSource = AutoOpenManager.DataSourceID.HasValue ? DataSourceManager.FindDataSource(AutoOpenManager.DataSourceID.Value) : null;
            dataSource ??= DataSourceManager.GetDefaultDataSource();
            if (dataSource == null)
            {
                return;
            }

            ConnectionManager.DataSource = dataSource;
            Kernel.Kernel.UIService.RefreshAllConnectionView(true, false);

            foreach (var id in AutoOpenManager.ConnectionIDs ?? new System.Guid[0])
            {
                var connection = EngineCurrencyManager.DataSourceEngine.FindConnection(id);
                if (connection == null)
                {
                    continue;
                }

                if (AutoOpenManager.Action == ProtocolHandlerAction.Open || AutoOpenManager.Action == ProtocolHandlerAction.OpenConnection)
                {
                    ConnectionManager.OpenConnection(connection);
                }
                else
                {
                    Kernel.Kernel.UIService.FrmMain.SelectConnection(connection);
                }
            }

            if (!string.IsNullOrEmpty(AutoOpenManager.Filter))
            {
                Kernel.Kernel.UIService.FrmMain.Filter = AutoOpenManager.Filter;
                Kernel.Kernel.UIService.FrmMain.ApplyFilter();
            }
        }

        public bool IsProfileLevel(ProfilerLevel level)
        {
            return ProfileManager.IsProfilerLevel(level);
        }
    }
}
