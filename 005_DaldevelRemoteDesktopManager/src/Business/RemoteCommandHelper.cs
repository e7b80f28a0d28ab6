using System;
using System.Linq;
using Daldevel.Server.ApiWrapper.Models;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Runs remote commands through a data source's server: the parameters travel as JSON and the
    /// answers come back the same way. No answer (an unreachable server) gives default values and
    /// leaves a batch's callbacks uncalled.
    /// </summary>
    public static class RemoteCommandHelper
    {
        public static void ExecuteBatchRemoteCommands(RemoteCommandBatchContext batch, Func<RemoteCommandBatchInput, RemoteCommandBatchResult> execute)
        {
            if (batch == null)
            {
                return;
            }

            var input = new RemoteCommandBatchInput
            {
                Commands = batch.Items.Select(x => CreateInput(x.Name, batch.ConnectionContext, x.Parameter)).ToArray()
            };

            var results = execute(input)?.Results;
            if (results == null)
            {
                return;
            }

            for (var i = 0; i < results.Length && i < batch.Items.Count; i++)
            {
                var item = batch.Items[i];
                item.OnResult(results[i]?.Result == null ? null : JsonConvert.DeserializeObject(results[i].Result, item.ResultType));
            }
        }

        public static T ExecuteRemoteCommand<T, U>(string commandName, ConnectionContext context, U parameter, Func<string, RemoteCommandInput, RemoteCommandResult> execute)
        {
            var result = execute(commandName, CreateInput(commandName, context, parameter));
            return result?.Result == null ? default(T) : JsonConvert.DeserializeObject<T>(result.Result);
        }

        private static RemoteCommandInput CreateInput(string commandName, ConnectionContext context, object parameter)
        {
            return new RemoteCommandInput
            {
                CommandName = commandName,
                HostUsername = context?.HostUsername,
                Parameter = JsonConvert.SerializeObject(parameter)
            };
        }
    }
}
