using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Runs remote commands by name; each command is registered once at start-up.
    /// </summary>
    public static class RemoteCommandDispatcher
    {
        private static readonly Dictionary<string, object> commands = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private static readonly object commandsLock = new object();

        /// <summary>
        /// Runs the named command. An unknown name, or a command with other parameter or result
        /// types, throws InvalidOperationException when throwIfUnknown is set and gives
        /// default(T) otherwise.
        /// </summary>
        public static T ExecuteCommand<T, U>(string commandName, ConnectionContext context, U parameter, bool throwIfUnknown)
        {
            object command;
            lock (commandsLock)
            {
                commands.TryGetValue(commandName ?? string.Empty, out command);
            }

            if (command is IRemoteCommand<T, U> typedCommand)
            {
                return typedCommand.Execute(context, parameter);
            }

            if (throwIfUnknown)
            {
                throw new InvalidOperationException($"Unknown remote command '{commandName}'.");
            }

            return default(T);
        }

        /// <summary>
        /// A command registered again under the same name replaces the first.
        /// </summary>
        public static void Register<T, U>(IRemoteCommand<T, U> command)
        {
            if (command == null)
            {
                return;
            }

            lock (commandsLock)
            {
                commands[command.Name] = command;
            }
        }
    }
}
