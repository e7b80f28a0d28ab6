/*
 * Holds the batch actions the program offers, registered once in the static constructor, and runs
 * one against a connection only after that action's CanExecute accepts it.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class BatchActionManager
    {
		private static readonly List<BaseBatchAction> batchActions;

        static BatchActionManager()
        {
			BatchActionManager.batchActions = new List<BaseBatchAction>();
			BatchActionManager.batchActions.Add(new BatchActionAutomaticWeb());
		}

        public static BaseBatchAction[] Actions
        {
            // Returns a new array each time, so callers cannot change the registered list.
            get { return BatchActionManager.batchActions.ToArray(); }
        }

        public static BatchActionResult ExecuteBatchAction(BaseBatchAction baseBatchAction, Connection connection, BatchActionParameter batchActionParameter)
        {
            if (baseBatchAction.CanExecute(connection, batchActionParameter))
            {
                return baseBatchAction.Execute(connection, batchActionParameter);
            }
            else
            {
                // A rejected action yields a Failed result carrying the connection's ID instead of
                // throwing.
                return new BatchActionResult()
                {
                    Status = BatchActionResultStatus.Failed,
                    Message = MsgResources.BatchActionCouldNotBeExecuted,
                    ConnectionId = connection.ID
                };
            }
        }
    }
}
