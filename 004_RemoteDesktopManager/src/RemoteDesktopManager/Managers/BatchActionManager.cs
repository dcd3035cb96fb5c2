/*
 * Keeps a fixed registry of batch actions, filled once in the static constructor, and runs one of
 * them on a connection. A failure result is returned instead of running the action when it reports
 * that it cannot execute.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class BatchActionManager
    {
        private static readonly List<BaseBatchAction> batchActions = new List<BaseBatchAction>();

        public static BaseBatchAction[] Actions
        {
            // Returns a copy, so callers cannot add or remove registered actions.
            get { return batchActions.ToArray(); }
        }

        static BatchActionManager()
        {
            batchActions.Add(new BatchActionAutomaticWeb());
        }

        public static BatchActionResult ExecuteBatchAction(BaseBatchAction baseBatchAction, Connection connection, BatchActionParameter batchActionParameter)
        {
            // CanExecute gates execution; when it refuses, the result carries Failed status, a
            // generic message and the connection's ID.
            if (baseBatchAction.CanExecute(connection, batchActionParameter))
            {
                return baseBatchAction.Execute(connection, batchActionParameter);
            }

            return new BatchActionResult
            {
                Status = BatchActionResultStatus.Failed,
                Message = MsgResources.BatchActionCouldNotBeExecuted,
                ConnectionId = connection.ID
            };
        }
    }
}
