/*
 * Decides where commands for a connection run and dispatches them: either through the connection's
 * data source, or locally through RemoteCommandDispatcher or the batch itself.
 * GetExecutionPrerequisites makes this choice for every method that calls it. A non-null
 * connection selects DataSource mode, with the connection's own data source or else the current
 * one, and a null connection selects Local mode. CommandWillBeExecutedRemotely and
 * SupportsRemoteCommands also check the data source's SupportRemoteCommandsThroughDataSource flag,
 * whereas Execute and ExecuteRemoteCommands go by mode alone.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.ProxyServer;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public static class RemoteCommandManager
    {
        public static bool SupportsRemoteCommands(Connection connection)
        {
            if (connection == null)
                return false;

            // The connection's own data source is preferred. When it cannot be found, the current
            // one from ConnectionService is used.
            BaseConnectionDataSource ds = Kernel.DataSourceService.FindDataSource(connection.DataSourceID) ?? Kernel.ConnectionService.DataSource;

            return SupportsRemoteCommands(connection.RemoteCommand, ds);
        }

        public static bool SupportsRemoteCommands(RemoteCommandConnection remoteCommand, BaseConnectionDataSource dataSource)
        {
            // A connection with no RemoteCommand settings never supports remote commands, whatever
            // the data source allows.
            if (remoteCommand == null)
                return false;

            return dataSource.SupportRemoteCommandsThroughDataSource;
        }

        public static bool CommandWillBeExecutedRemotely(Connection connection, ConnectionContext context)
        {
            if (connection == null)
                return false;

            ClientApplicationInfo cliInfo;
            BaseConnectionDataSource ds;
            RemoteCommandMode mode;
            RemoteManagementClient client;
            GetExecutionPrerequisites(connection, context, out cliInfo, out ds, out mode, out client);

            // True only for a non-null connection whose data source supports remote commands. A
            // null connection is always local.
            return mode == RemoteCommandMode.DataSource && ds.SupportRemoteCommandsThroughDataSource;
        }

        public static T Execute<T, U>(Connection connection, string commandName, ConnectionContext context, U parameter)
        {
            // A null or empty command name returns default(T), which is null for reference types
            // and zero for numbers, without logging or running anything.
            if (string.IsNullOrEmpty(commandName))
                return default(T);

            ClientApplicationInfo cliInfo;
            BaseConnectionDataSource ds;
            RemoteCommandMode mode;
            RemoteManagementClient client;
            GetExecutionPrerequisites(connection, context, out cliInfo, out ds, out mode, out client);

            // The host username is used only in the debug line. It is empty when context or its
            // HostUsername is null.
            string username = context?.HostUsername ?? string.Empty;

            // The data source path is taken for any non-null connection, without checking
            // SupportRemoteCommandsThroughDataSource.
            if (mode == RemoteCommandMode.DataSource)
            {
                LogManager.LogDebug($"RemoteCommand (DATASOURCE): Name={commandName} Mode={mode} Username={username}", DebugLevel.Info);
                return ds.ExecuteRemoteCommand<T, U>(commandName, context, parameter);
            }
            else
            {
                LogManager.LogDebug($"RemoteCommand (LOCAL): Name={commandName} Mode={mode} Username={username}", DebugLevel.Info);
                return RemoteCommandDispatcher.ExecuteCommand<T, U>(commandName, context, parameter, true);
            }
        }

        public static void ExecuteRemoteCommands(Connection connection, RemoteCommandBatchContext batch)
        {
            // A null batch is ignored. Otherwise the batch's own ConnectionContext supplies the
            // username, and a null connection runs the batch locally with ExecuteAll.
            if (batch == null)
                return;

            ClientApplicationInfo cliInfo;
            BaseConnectionDataSource ds;
            RemoteCommandMode mode;
            RemoteManagementClient client;
            GetExecutionPrerequisites(connection, batch.ConnectionContext, out cliInfo, out ds, out mode, out client);

            string username = batch.ConnectionContext?.HostUsername ?? string.Empty;

            if (mode == RemoteCommandMode.DataSource)
            {
                LogManager.LogDebug($"BatchRemoteCommand (DATASOURCE): Mode={mode} Username={username}", DebugLevel.Info);
                ds.ExecuteBatchRemoteCommands(batch);
            }
            else
            {
                LogManager.LogDebug($"BatchRemoteCommand (LOCAL): Mode={mode} Username={username}", DebugLevel.Info);
                batch.ExecuteAll();
            }
        }

        private static void GetExecutionPrerequisites(Connection connection, ConnectionContext context, out ClientApplicationInfo cliInfo, out BaseConnectionDataSource dataSource, out RemoteCommandMode mode, out RemoteManagementClient client)
        {
            cliInfo = new ClientApplicationInfo
            {
                Version          = Kernel.ApplicationService.Version,
                ApplicationPlatform = Kernel.ApplicationService.Descriptor.ClientPlatform,
                ApplicationSource = Kernel.ApplicationService.Descriptor.ClientApplication,
            };

            // client is always null here. cliInfo is filled from the application's version and
            // descriptor before the connection is checked.
            client = null;

            if (connection == null)
            {
                dataSource = null;
                mode = RemoteCommandMode.Local;
                return;
            }

            dataSource = Kernel.DataSourceService.FindDataSource(connection.DataSourceID) ?? Kernel.ConnectionService.DataSource;
            mode = RemoteCommandMode.DataSource;
        }
    }
}
