using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Daldevel.Utils;
using Daldevel.Utils.CommandLine;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Services.Managers;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    /// <summary>
    /// Being static, it holds one set of parsed values for the whole process. Reset only resets the
    /// parser, and a later parse overwrites a field only when its switch is present.
    /// </summary>
    public static class ConsoleManager
    {
        #region Enums

        /// <summary>
        /// Set by ParseParameters. Its first member, Open, is also the default value of the field,
        /// so an action never assigned reads as Open.
        /// </summary>
        private enum Action
        {
            Open,
            ChangePassword,
            Register,
            OpenTemplate,
            Close,
            CloseVPN,
            OpenVPN,
            Filter
        }

        #endregion

        #region Constants

        /// <summary>
        /// Init registers all of these except SwitchProfiler, SwitchRestart,
        /// SwitchRestartKeepassPlugin and SwitchSilentStartUp, so this class's parser has no option
        /// for those four.
        /// </summary>
        public const string SwitchChangePassword = "changepassword:";
        public const string SwitchClose = "close";
        public const string SwitchCloseOnDisconnect = "CloseOnDisconnect";
        public const string SwitchDataSource = "datasource:";
        public const string SwitchDepartment = "department:";
        public const string SwitchDomain = "domain";
        public const string SwitchFilter = "filter:";
        public const string SwitchHelp1 = "Help";
        public const string SwitchHelp2 = "?";
        public const string SwitchHost = "host";
        public const string SwitchPassword = "password";
        public const string SwitchPort = "port";
        public const string SwitchProfiler = "/profiler";
        public const string SwitchRegisterSerial = "registerserial";
        public const string SwitchRegisterUser = "registeruser";
        public const string SwitchRestart = "/Restarting";
        public const string SwitchRestartKeepassPlugin = "KEEPASS";
        public const string SwitchSession = "session:";
        public const string SwitchSilentStartUp = "/Silent";
        public const string SwitchTabPage = "tabpage";
        public const string SwitchTabTitle = "tabtitle";
        public const string SwitchTemplate = "template";
        public const string SwitchUsername = "username";

        #endregion

        #region Fields

        private const int AttachParentProcess = -1;
        /// <summary>
        /// Chosen by ParseParameters and read by Execute to dispatch.
        /// </summary>
        private static Action action;
        private static CommandLineManager commandLineManager;
        /// <summary>
        /// Parsed from the session switch, a semicolon-separated list of GUIDs. It stays null when
        /// the switch is absent.
        /// </summary>
        private static Guid[] connectionIDs;
        /// <summary>
        /// Null unless the datasource switch held text the Guid constructor accepts.
        /// CurrentDataSource depends on it.
        /// </summary>
        private static System.Guid? dataSourceID;
        private static string department;
        private static string domain;
        private static string filter;
        /// <summary>
        /// Set when either help alias is found. Execute checks it only after ParseParameters
        /// succeeded.
        /// </summary>
        private static bool helpFound;
        private static string hostName;
        private static string newPassword;
        private static string newRegistrationName;
        private static string newRegistrationSerial;
        private static string password;
        /// <summary>
        /// Kept as text and passed on unparsed as PortText or PortString.
        /// </summary>
        private static string port;
        private static string tabPage;
        private static string tabTitle;
        private static string templateID;
        private static string userName;

        #endregion

        #region Properties

        /// <summary>
        /// Builds the parser on first access. Init returns at once while the field is null, so the
        /// field must be assigned before Init runs, as it is here.
        /// </summary>
        public static CommandLineManager CommandLineManager
        {
            get
            {
                if (ConsoleManager.commandLineManager == null)
                {
                    ConsoleManager.commandLineManager = new CommandLineManager();
                    ConsoleManager.Init();
                }
                return ConsoleManager.commandLineManager;
            }
        }

        public static bool ConsoleMode { get; private set; }

        public static bool RestartSwitchFound { get; private set; }

        /// <summary>
        /// Rebuilt on every read by looking up each parsed ID through
        /// EngineCurrencyManager.DataSourceEngine. CurrentDataSource is only checked for null. IDs
        /// with no match are dropped, so three IDs with one unknown give an array of two. The
        /// result is null when there is no data source or no IDs, and empty when nothing matches.
        /// </summary>
        private static Connection[] CurrentConnections
        {
            get
            {
                if (CurrentDataSource == null)
                    return null;

                if (connectionIDs == null || connectionIDs.Length == 0)
                    return null;

                var list = new List<Connection>();
                foreach (var id in connectionIDs)
                {
                    var connection = EngineCurrencyManager.DataSourceEngine.FindConnection(id);
                    if (connection != null)
                        list.Add(connection);
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// Looked up again on every read. It is null when no ID was parsed; otherwise it is
        /// whatever FindDataSource returns, and Execute treats a null there as a missing data
        /// source.
        /// </summary>
        private static BaseConnectionDataSource CurrentDataSource
        {
            get
            {
                if (dataSourceID == null)
                    return null;

                return DataSourceManager.FindDataSource(dataSourceID.GetValueOrDefault());
            }
        }

        private static string HelpMessage
        {
            get { return MsgResources.ConsoleManagerHelpMessage; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the program's own executable with the given arguments through the shell, using
        /// the runas verb, which asks Windows to run it elevated. It then waits up to 20 seconds
        /// (2000 * 10 ms) for that process to exit. The process is returned whether it exited or
        /// not. When Process.Start returns null, nothing is waited on and null is returned.
        /// </summary>
        public static Process ExecuteRestartTask(string arguments)
        {
            Process process;

            process = Process.Start(new ProcessStartInfo(FileManager.ExecutablePath)
            {
                UseShellExecute = true,
                Verb = "runas",
                Arguments = arguments
            });

            if (process != null)
            {
                process.WaitForExit(2000 * 10);
            }

            return process;
        }

        /// <summary>
        /// Going through the property makes sure the parser exists before its Reset. Init then
        /// registers every switch again.
        /// </summary>
        public static void Reset()
        {
            ConsoleManager.CommandLineManager.Reset();
            ConsoleManager.Init();
        }

        public static int? Run(string[] args)
        {
            if (args.Length == 1)
            {
                var argument = args[0];
                if (File.Exists(argument))
                    return ProcessSingleFileArgument(argument);

                if (argument.StartsWith("rdm://", true, CultureInfo.InvariantCulture))
                    return ProtocolHandlerManager.Process(argument);
            }

            ConsoleMode = true;

            WriteLine(string.Empty);
            WriteLine(ApplicationService.ApplicationName + " " + SystemService.AssemblyVersion);
            WriteLine(string.Format(MsgResources.ConsoleManagerCopyright, DateTime.Now.Year));

            // With no arguments, or when the parser's Process returns false, Run ends with 0 after
            // the banner and executes nothing.
            if (args.Length == 0 || ConsoleManager.CommandLineManager.Process(args) == false)
            {
                return 0;
            }

            return Execute();
        }

        /// <summary>
        /// The order is fixed. Parsing comes first, then help, then options. Close, Filter,
        /// Register and OpenTemplate run before any data-source check, because they do not need
        /// one. Open and ChangePassword need a data source, its loaded connections and, when
        /// connections matched, the enterprise edition.
        /// </summary>
        private static int? Execute()
        {
            if (ConsoleManager.ParseParameters() == false)
            {
                return -1;
            }

            if (ConsoleManager.helpFound)
            {
                return ConsoleManager.ShowHelp();
            }

            // Options load only after parsing succeeded and help was not asked for. The Execute*
            // methods below read OptionManager.Options.
            OptionManager.LoadOptions();

            if (ConsoleManager.action == Action.Close)
            {
                return ConsoleManager.ExecuteClose();
            }
            
            if (ConsoleManager.action == Action.Filter)
            {
                return ConsoleManager.ExecuteFilter();
            }

            if (ConsoleManager.action == Action.Register)
            {
                return ConsoleManager.ExecuteRegistration();
            }

            if (ConsoleManager.action == Action.OpenTemplate)
            {
                return ConsoleManager.ExecuteOpenTemplate();
            }

            // The missing-data-source error is shown both as a UI message and on the console.
            if (ConsoleManager.CurrentDataSource == null)
            {
                UIService.ShowErrorMessage(MsgResources.ConsoleManagerDataSourceNotFound);

                WriteLine(MsgResources.ConsoleManagerDataSourceNotFound);
                return -1;
            }

            // Connections are reloaded when no data source is selected, when another one is
            // selected, or when the UI engine's connection cache is empty. For example, with the
            // requested source already selected and its connections cached, this block is skipped.
            if (ConnectionManager.DataSource == null || ConnectionManager.DataSource.ID != ConsoleManager.CurrentDataSource.ID || EngineCurrencyManager.CurrentUIEngine.ConnectionsCache.Length == 0)
            {
                ActionService.SelectDataSource(ConsoleManager.CurrentDataSource.ID);
                // If ConnectionManager.DataSource still differs after SelectDataSource, the
                // requested source is assigned directly, so LoadConnections and the ID lookups use
                // it.
                if (ConnectionManager.DataSource.ID != ConsoleManager.CurrentDataSource.ID)
                    ConnectionManager.DataSource = ConsoleManager.CurrentDataSource;

                ConnectionManager.LoadConnections(ConsoleManager.CurrentDataSource);
            }

            // When no session ID was given or none matched a loaded connection, the request
            // becomes "open this data source in the UI". AutoOpenManager gets the data-source ID
            // and, if one was given, the department, and null is returned. The enterprise check
            // below is not reached on this path.
            if (ArrayUtils.IsNullOrEmpty(ConsoleManager.CurrentConnections))
            {
                AutoOpenManager.DataSourceID = ConsoleManager.CurrentDataSource.ID;

                if (!string.IsNullOrEmpty(ConsoleManager.department) && ConsoleManager.CurrentDataSource != null)
                {
                    AutoOpenManager.Department = ConsoleManager.department;
                }
                return null;
                
            }

            if (RegistrationManager.IsEnterpriseEdition == false)
            {
                WriteLine(MsgResources.ConsoleManagerEnterpriseOnly);
                return -1;
            }


            // Only Open and ChangePassword can reach here, because the other actions returned
            // earlier.
            switch (ConsoleManager.action)
            {
                case Action.Open:
                    return ConsoleManager.ExecuteOpen();
                case Action.ChangePassword:
                    return ConsoleManager.ExecuteChangePassword();
            }

            WriteLine(MsgResources.ConsoleManagerNoActionSpecified);
            return -1;
        }

        /// <summary>
        /// Applies newPassword to each matched connection and saves only those where SetPassword
        /// returned true. Failures are reported per connection, so the method returns 0 even when
        /// every connection failed.
        /// </summary>
        private static int ExecuteChangePassword()
        {
            if (ArrayUtils.IsNullOrEmpty(ConsoleManager.CurrentConnections))
            {
                return -1;
            }

            foreach (var connection in ConsoleManager.CurrentConnections)
            {
                if (connection.SetPassword(ConsoleManager.newPassword))
                {
                    // Saving does not disconnect: an open session stays connected while its saved
                    // password is updated.
                    ConnectionManager.SaveConnection(ConsoleManager.CurrentDataSource, connection);
                    ConsoleManager.WriteLine(string.Format(MsgResources.ConsoleManagerPasswordChangedForX, connection.Name));
                }
                else
                {
                    ConsoleManager.WriteLine(string.Format(MsgResources.ConsoleManagerThePpasswordCantBeChangedForX, connection.Name));
                }
            }
            return 0;
        }

        /// <summary>
        /// Uses the raw parsed IDs, not CurrentConnections, because it runs before any data source
        /// is loaded. It returns -1 only when no session IDs were given. The closing itself is left
        /// to AutoOpenManager.
        /// </summary>
        private static int? ExecuteClose()
        {
            if (ArrayUtils.IsNullOrEmpty(ConsoleManager.connectionIDs))
            {
                return -1;
            }

            AutoOpenManager.ConnectionIDs = ConsoleManager.connectionIDs;
            AutoOpenManager.Close = true;
            return 0;
        }

        /// <summary>
        /// tabPage is available here because ParseParameters reads it before it checks the filter
        /// switch. Returning null leaves the filtering to the UI.
        /// </summary>
        private static int? ExecuteFilter() {
            AutoOpenManager.Filter = ConsoleManager.filter;
            AutoOpenManager.TabPageText = ConsoleManager.tabPage;
            return null;
        }

        /// <summary>
        /// Embedded connections and virtual groups are queued for the UI through AutoOpenManager
        /// and turn the result into null. Every other connection is opened directly, so the result
        /// stays 0 when all were opened that way.
        /// </summary>
        private static int? ExecuteOpen()
        {
            if (ArrayUtils.IsNullOrEmpty(ConsoleManager.CurrentConnections))
            {
                return -1;
            }

            int? result = 0;
            var connectionIDs = new List<Guid>();
            AutoOpenManager.Action = ProtocolHandlerAction.OpenConnection;

            foreach (var connection in ConsoleManager.CurrentConnections)
            {
                if (connection.OpenEmbedded || connection.ConnectionType == ConnectionType.VirtualGroup)
                {
                    AutoOpenManager.DataSourceID = ConsoleManager.CurrentDataSource.ID;
                    connectionIDs.Add(connection.ID);
                    result = null;
                }
                else
                {
                    // The OpenSessionShortcutSilent option suppresses the "opening" line for
                    // directly opened connections.
                    if (!OptionManager.Options.OpenSessionShortcutSilent)
                    {
                        ConsoleManager.WriteLine(string.Format(MsgResources.ConsoleManagerOpeningSessionX, connection.Name), false);
                    }
                    // Multiple sessions are allowed when the connection's own setting is True, or
                    // when it is Default and the global option allows them. A setting of False
                    // forbids them whatever the global option says. When they are forbidden and
                    // the connection can be focused, the existing session is reused. It is
                    // reconnected if ReconnectOnDoubleClick is on and the connection can be
                    // closed, and focused otherwise. Either way the method returns null at once,
                    // so later connections and the AutoOpenManager assignments below are skipped.
                    if (!(OptionManager.Options.AllowMultipleConnectionPerSession && connection.MetaInformation.AllowMultipleConnections == DefaultBoolean.Default || connection.MetaInformation.AllowMultipleConnections == DefaultBoolean.True) && ConnectionManager.CanFocusConnection(connection))
                    {
                        if (OptionManager.Options.ReconnectOnDoubleClick == true && ConnectionManager.CanCloseConnection(connection))
                        {
                            ActionService.Reconnect(connection);
                            return null;
                        }
                        ConnectionManager.FocusConnection(connection);
                        return null;
                    }

                    // Opened straight through ConnectionManager instead of being queued for
                    // AutoOpenManager.
                    ConnectionManager.OpenConnection(connection);
                }
            }

            // Only the IDs of embedded connections and virtual groups are queued. The host, port
            // and credential overrides go along for the UI to apply.
            AutoOpenManager.ConnectionIDs = connectionIDs.ToArray();
            AutoOpenManager.TabPageText = ConsoleManager.tabTitle;
            AutoOpenManager.TabTitle = ConsoleManager.tabTitle;
            AutoOpenManager.TabPageText = ConsoleManager.tabPage;
            AutoOpenManager.HostName = ConsoleManager.hostName;
            AutoOpenManager.PortText = ConsoleManager.port;
            AutoOpenManager.UserName = ConsoleManager.userName;
            AutoOpenManager.Domain = ConsoleManager.domain;
            AutoOpenManager.Password = ConsoleManager.password.ToSecureString();

            return result;
        }

        /// <summary>
        /// Both values must be non-empty. ParseParameters already demands a host switch with a
        /// template, and this check also rejects empty strings.
        /// </summary>
        private static int? ExecuteOpenTemplate()
        {
            if (string.IsNullOrEmpty(ConsoleManager.templateID) || string.IsNullOrEmpty(ConsoleManager.hostName))
            {
                WriteLine(MsgResources.ConsoleManagerInvalidParameters);
                return -1;
            }

            // Only local templates are searched.
            var connection = TemplateManager.FindLocalTemplate(ConsoleManager.templateID);
            if (connection == null)
            {
                WriteLine(MsgResources.ConsoleManagerUnableToFindTheTemplate);
                return -1;
            }

            // Embedded templates are handed to AutoOpenManager with all overrides, and null lets
            // the UI open them.
            if (connection.OpenEmbedded == true)
            {
                AutoOpenManager.TemplateID = ConsoleManager.templateID;
                AutoOpenManager.TabPageText = ConsoleManager.tabPage;
                AutoOpenManager.TabTitle = ConsoleManager.tabTitle;
                AutoOpenManager.HostName = ConsoleManager.hostName;
                AutoOpenManager.PortText = ConsoleManager.port;
                AutoOpenManager.UserName = ConsoleManager.userName;
                AutoOpenManager.Domain = ConsoleManager.domain;
                AutoOpenManager.Password = ConsoleManager.password.ToSecureString();
                AutoOpenManager.Action = ProtocolHandlerAction.OpenConnection;
                return null;
            }

            // A non-embedded template goes through QuickConnect, with the template ID passed as
            // QuickConnectType. The result is 0 when QuickConnect returns true and -1 otherwise.
            if (QuickConnectManager.QuickConnect(new QuickConnectParameter() { TabTitle = ConsoleManager.tabTitle, HostName = ConsoleManager.hostName, PortString = ConsoleManager.port, UserName = ConsoleManager.userName, Domain = ConsoleManager.domain, Password = ConsoleManager.password.ToSecureString(), QuickConnectType = ConsoleManager.templateID }))
            {
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// Writes the new name and serial into the stored license token and into
        /// RegistrationManager, then checks the registration.
        /// </summary>
        private static int ExecuteRegistration()
        {
            var token = OptionManager.Options.LocalLicenseToken;
            token.Name = ConsoleManager.newRegistrationName;

            RegistrationManager.Serial = ConsoleManager.newRegistrationSerial;
            token.Serial = ConsoleManager.newRegistrationSerial;
            OptionManager.Options.LocalLicenseToken = token;

            var registrationError = RegistrationManager.CheckRegistration(true);
            // Success is judged by IsEnterpriseEdition after the check, not by registrationError.
            // Any other result, including a serial that is valid but not enterprise, takes the
            // failure path without saving the options.
            if (RegistrationManager.IsEnterpriseEdition)
            {
                OptionManager.SaveOptions(true);

                ConsoleManager.WriteLine(MsgResources.ConsoleManagerRegistrationSuccessful);
                return 0;
            }

            ConsoleManager.WriteLine(MsgResources.ConsoleManagerInvalidSerialNumberSpecified);

            var token2 = OptionManager.Options.LocalLicenseToken;
            token2.Name = ConsoleManager.newRegistrationName;
            RegistrationManager.Serial = ConsoleManager.newRegistrationSerial;
            token2.Serial = ConsoleManager.newRegistrationSerial;
            OptionManager.Options.LocalLicenseToken = token2;

            // The error value from CheckRegistration is printed after an arrow prefix.
            ConsoleManager.WriteLine("---> " + registrationError.ToString());
            return -1;
        }

        /// <summary>
        /// Picks the connection to open from a file's list. A single entry is returned as is, even
        /// if it cannot be opened. Otherwise the first entry that is not a VirtualModule and whose
        /// type and subtype ConnectionTypeManager says can be opened wins. Failing that, the first
        /// VirtualModule wins, and otherwise the result is null. For example, [VirtualModule A,
        /// openable B] gives B, and [VirtualModule A, VirtualModule B] gives A.
        /// </summary>
        private static Connection FindMainConnection(Connection[] connections)
        {
            if (ArrayUtils.IsNullOrEmpty(connections))
            {
                return null;
            }

            if (connections.Length == 1)
            {
                return connections[0];
            }

            foreach (var connection in connections)
            {
                if (connection.ConnectionType != ConnectionType.VirtualModule && ConnectionTypeManager.SupportOpen(connection.ConnectionType, connection.ConnectionSubType))
                {
                    return connection;
                }
            }

            foreach (var connection in connections)
            {
                if (connection.ConnectionType == ConnectionType.VirtualModule)
                {
                    return connection;
                }
            }

            return null;
        }

        /// <summary>
        /// Does nothing until the parser exists, so it takes effect only through the
        /// CommandLineManager property or Reset. Both help aliases share one option. Bool options
        /// are plain flags, and Value options carry text. The help text is also set as the parser's
        /// DefaultMessage.
        /// </summary>
        private static void Init()
        {
            if (ConsoleManager.commandLineManager == null)
            {
                return;
            }

            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new BoolCommandLineOption(new string[] { SwitchHelp1, SwitchHelp2 }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new BoolCommandLineOption(new string[] { SwitchClose }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new BoolCommandLineOption(new string[] { SwitchCloseOnDisconnect }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchFilter }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchDataSource }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchDepartment }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchSession }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchChangePassword }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchRegisterUser }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchRegisterSerial }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchHost }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchPort }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchUsername }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchDomain }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchPassword }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchTabPage }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchTabTitle }));
            ConsoleManager.commandLineManager.RegisterCommandLineSwitch(new ValueCommandLineOption(new string[] { SwitchTemplate }));
            
            ConsoleManager.commandLineManager.DefaultMessage = HelpMessage;
        }

        /// <summary>
        /// Reads the switches in a fixed order. Help, CloseOnDisconnect, data source and session
        /// come first, because Close and every later action use them. Close returns right after,
        /// skipping everything else, and Filter returns right after the tab page is read. After
        /// that, change password beats registration, registration beats template, and anything else
        /// means Open. The method returns false, after printing why, on a bad GUID or a missing
        /// registration or host value.
        /// </summary>
        private static bool ParseParameters()
        {
            var helpOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(SwitchHelp1) as BoolCommandLineOption;
            if (helpOption == null)
            {
                // Both aliases belong to the same registered option, so the second lookup is only
                // a fallback.
                helpOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(SwitchHelp2) as BoolCommandLineOption;
            }
            // Finding help does not stop parsing. A bad GUID therefore still reports the GUID
            // error and returns false before Execute can show the help.
            if (helpOption.Found == true)
            {
                ConsoleManager.helpFound = true;
            }

            var closeOnDisconnnectOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchCloseOnDisconnect) as BoolCommandLineOption;
            if ((closeOnDisconnnectOption != null) && (closeOnDisconnnectOption.Found == true))
            {
                // This is set on AutoOpenManager during parsing, so it stays set even if parsing
                // later returns false.
                AutoOpenManager.CloseOnDisconnnect = true;
            }

            var dataSourceOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchDataSource) as ValueCommandLineOption;
            if (dataSourceOption != null && dataSourceOption.Values.Length != 0)
            {
                try
                {
                    // The Guid constructor throws on malformed text, and the catch turns that into
                    // a console message and false. The department is read only inside this block,
                    // so without a valid data-source ID it is ignored.
                    ConsoleManager.dataSourceID = new System.Guid(dataSourceOption.Values[0]);

                    var department = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchDepartment) as ValueCommandLineOption;
                    if (department != null && department.Values.Length != 0)
                    {
                        ConsoleManager.department = department.Values[0];
                    }
                }
                catch
                {
                    ConsoleManager.WriteLine(MsgResources.ConsoleManagerInvalidDataSourceId);
                    return false;
                }
            }

            var sessionOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchSession) as ValueCommandLineOption;
            if (sessionOption != null && sessionOption.Values.Length != 0)
            {
                try
                {
                    // Splits on ';' and drops empty parts, so "a;;b;" with two valid GUIDs gives
                    // two IDs. Any part that is not a GUID fails the whole switch. A value made
                    // only of separators gives an empty array.
                    var connectionIDs = StringUtils.NullToEmpty(sessionOption.Values[0]).Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    var guids = new List<Guid>();
                    foreach (var id in connectionIDs)
                        guids.Add(new Guid(id));

                    ConsoleManager.connectionIDs = guids.ToArray();
                }
                catch
                {
                    ConsoleManager.WriteLine(MsgResources.ConsoleManagerInvalidSessionIdSpecified);
                    return false;
                }
            }

            // Close needs only the session IDs, so it returns before the tab, filter and
            // connection switches are read.
            var closeOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(SwitchClose) as BoolCommandLineOption;
            if (closeOption != null && closeOption.Found == true)
            {
                action = Action.Close;
                return true;
            }

            var tabPageOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchTabPage) as ValueCommandLineOption;
            if (tabPageOption != null && tabPageOption.Values.Length != 0)
            {
                ConsoleManager.tabPage = tabPageOption.Values[0];
            }

            // A filter wins over every action after it, and the host and credential switches are
            // not read for it.
            var filterOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchFilter) as ValueCommandLineOption;
            if (filterOption != null && filterOption.Values.Length != 0)
            {
                ConsoleManager.filter = filterOption.Values[0];
                action = Action.Filter;
                return true;
            }

            var changePasswordOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchChangePassword) as ValueCommandLineOption;
            var registerUserOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchRegisterUser) as ValueCommandLineOption;
            var registerSerialOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchRegisterSerial) as ValueCommandLineOption;
            var templateOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchTemplate) as ValueCommandLineOption;
            var hostOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchHost) as ValueCommandLineOption;
            var portOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchPort) as ValueCommandLineOption;
            var usernameOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchUsername) as ValueCommandLineOption;
            var domainOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchDomain) as ValueCommandLineOption;
            var passwordOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchPassword) as ValueCommandLineOption;

            if (hostOption != null && hostOption.Values.Length != 0)
            {
                ConsoleManager.hostName = hostOption.Values[0];
            }

            if (portOption != null && portOption.Values.Length != 0)
            {
                ConsoleManager.port = portOption.Values[0];
            }

            if (usernameOption != null && usernameOption.Values.Length != 0)
            {
                ConsoleManager.userName = usernameOption.Values[0];
            }

            if (domainOption != null && domainOption.Values.Length != 0)
            {
                ConsoleManager.domain = domainOption.Values[0];
            }

            if (passwordOption != null && passwordOption.Values.Length != 0)
            {
                ConsoleManager.password = passwordOption.Values[0];
            }

            var tabTitleOption = ConsoleManager.CommandLineManager.GetCommandLineOptionBySwitch(ConsoleManager.SwitchTabTitle) as ValueCommandLineOption;
            if (tabTitleOption != null && tabTitleOption.Values.Length != 0)
            {
                ConsoleManager.tabTitle = tabTitleOption.Values[0];
            }

            // Only one action is chosen. If change password and registration are both given,
            // registration is ignored.
            if (changePasswordOption != null && changePasswordOption.Values.Length != 0)
            {
                ConsoleManager.newPassword = changePasswordOption.Values[0];
                action = Action.ChangePassword;
            }
            else if ((registerSerialOption != null && registerSerialOption.Values.Length != 0) || (registerUserOption != null && registerUserOption.Values.Length != 0))
            {
                action = Action.Register;
                // Either registration switch selects Register, but both values are required.
                if (registerUserOption == null || registerUserOption.Values.Length == 0)
                {
                    ConsoleManager.WriteLine(MsgResources.ConsoleManagerTheNewRegistrationNameMustBeSpecified);
                    return false;
                }

                if (registerSerialOption == null || registerSerialOption.Values.Length == 0)
                {
                    ConsoleManager.WriteLine(MsgResources.ConsoleManagerTheNewRegistrationSerialNumberMustBeSpecified);
                    return false;
                }

                // Leading colons are trimmed from both values, and then RemoveQuotes is applied.
                newRegistrationName = registerUserOption.Values[0].TrimStart(':').RemoveQuotes();
                newRegistrationSerial = registerSerialOption.Values[0].TrimStart(':').RemoveQuotes();
            }
            else if (templateOption != null && templateOption.Values.Length != 0)
            {
                // A template without a host is rejected here, before the template ID is stored.
                if (hostOption == null || hostOption.Values.Length == 0)
                {
                    ConsoleManager.WriteLine(MsgResources.ConsoleManagerTheHostNameMustBeSpecified);
                    return false;
                }

                ConsoleManager.templateID = templateOption.Values[0];
                action = Action.OpenTemplate;
            }
            else
            {
                action = Action.Open;
            }

            return true;
        }

        /// <summary>
        /// Handles a lone argument that names an existing file. The extension is upper-cased before
        /// it is compared, so ".RDM" and ".rdm" both match. For any other extension the application
        /// is shut down. An exception from the first shutdown attempt is logged and shown before
        /// Shutdown is called again.
        /// </summary>
        private static int? ProcessSingleFileArgument(string argument)
        {
            var filename = argument;

            var extension = StringUtils.NullToEmpty(Path.GetExtension(filename)).ToUpper();
            if (extension == ".rdm".ToUpper() || extension == ".rdmj".ToUpper())
            {
                var text = FileUtils.ReadAllText(filename);
                // Content that is not XML is rejected with the encrypted-file message and -1.
                if (SerializationManager.IsXml(text) == false)
                {
                    UIService.ShowErrorMessage(MsgResources.UnableToOpenEncryptedFile);
                    return -1;
                }

                var connections = (Connection[])SerializationManager.LoadObjectFromString(text, typeof(Connection[]));

                // .rdmj files are deleted after they are loaded. A failed delete is ignored, so
                // opening still goes ahead.
                if (extension == ".rdmj".ToUpper())
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch
                    {
                    }
                }

                // An empty connection list returns -1.
                if (connections.Length != 0)
                {
                    var mainConnection = FindMainConnection(connections);

                    // mainConnection can be null when no entry is openable and none is a
                    // VirtualModule. Nothing is opened then.
                    if (mainConnection == null)
                    {
                        return -1;
                    }

                    // An embedded main connection goes to AutoOpenManager together with the whole
                    // list as linked connections, and null lets the UI open it. Otherwise it is
                    // opened directly and the result is 0.
                    if (mainConnection.OpenEmbedded == true)
                    {
                        AutoOpenManager.Connection = mainConnection;
                        AutoOpenManager.LinkedConnections = connections;
                        AutoOpenManager.Action = ProtocolHandlerAction.OpenConnection;
                        return null;
                    }
                    else
                    {
                        ConnectionManager.OpenConnection(mainConnection);
                        return 0;
                    }
                }

                return -1;
            }

            try
            {
                Application.Shutdown();
            }
            catch (Exception exception)
            {
                LogManager.LogError(exception);
                UIService.ShowErrorMessage(MsgResources.ConsoleManagerTheApplicationIsUnableToExecuteTheAutoUpdate);
            }

            Application.Shutdown();
            return 0;
        }

        /// <summary>
        /// Showing help returns -1, the same code as a failure.
        /// </summary>
        private static int ShowHelp()
        {
            ConsoleManager.WriteLine(ConsoleManager.HelpMessage);
            return -1;
        }

        /// <summary>
        /// Every message goes both to the debug log at Level1 and to standard output.
        /// </summary>
        private static void WriteLine(string value, bool disableUI = true)
        {
            LogManager.LogDebug(value, DebugLevel.Level1, false);
            Console.WriteLine(value);
        }

        #endregion
    }
}
