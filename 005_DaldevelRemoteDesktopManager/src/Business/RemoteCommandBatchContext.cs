using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Remote commands to run together against one computer, in the order they were added.
    /// </summary>
    public class RemoteCommandBatchContext
    {
        private readonly List<Action> commands = new List<Action>();
        private readonly List<(string Name, object Parameter, Type ResultType, Action<object> OnResult)> items = new List<(string, object, Type, Action<object>)>();

        public RemoteCommandBatchContext(ConnectionContext connectionContext)
        {
            ConnectionContext = connectionContext;
        }

        public ConnectionContext ConnectionContext { get; }

        /// <summary>
        /// The queued commands, for a data source that runs the batch elsewhere.
        /// </summary>
        public IReadOnlyList<(string Name, object Parameter, Type ResultType, Action<object> OnResult)> Items => items;

        /// <summary>
        /// Queues a command; its result is handed to onResult when the batch runs.
        /// </summary>
        public void Add<T, U>(string commandName, U parameter, Action<T> onResult = null)
        {
            commands.Add(() =>
            {
                var result = RemoteCommandDispatcher.ExecuteCommand<T, U>(commandName, ConnectionContext, parameter, true);
                onResult?.Invoke(result);
            });
            items.Add((commandName, parameter, typeof(T), result => onResult?.Invoke((T)result)));
        }

        /// <summary>
        /// Runs every queued command here; the first failure stops the batch.
        /// </summary>
        public void ExecuteAll()
        {
            foreach (var command in commands)
            {
                command();
            }
        }
    }
}
