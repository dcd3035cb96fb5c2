using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>What a synchronizer found for one synchronizer entry: the entries to create, move and delete.</summary>
    public class SyncConnectionAction
    {
        public SyncConnectionAction(Connection source)
        {
            Source = source;
        }

        public List<Connection> DeletedConnections { get; } = new List<Connection>();

        public List<Connection> MovedConnections { get; } = new List<Connection>();

        public List<Connection> NewConnections { get; } = new List<Connection>();

        /// <summary>The synchronizer entry.</summary>
        public Connection Source { get; }
    }

    /// <summary>The outcome of synchronizer tasks: applied once every task has completed.</summary>
    public class SyncConnectionResult
    {
        private readonly List<SyncConnectionAction> actions = new List<SyncConnectionAction>();
        private int completedTaskCount;

        public SyncConnectionResult(int taskCount, string dataSourceId, string repositoryId)
        {
            TaskCount = taskCount;
            DataSourceId = dataSourceId;
            RepositoryId = repositoryId;
        }

        public SyncConnectionAction[] Actions
        {
            get
            {
                lock (actions)
                {
                    return actions.ToArray();
                }
            }
        }

        public int CompletedTaskCount => completedTaskCount;

        public string DataSourceId { get; }

        public string RepositoryId { get; }

        public int TaskCount { get; }

        /// <summary>Records what a task found and completes it.</summary>
        public void Add(SyncConnectionAction action)
        {
            if (action != null)
            {
                lock (actions)
                {
                    actions.Add(action);
                }
            }

            CompleteTask();
        }

        /// <summary>Completes a task that found nothing to change.</summary>
        public void CompleteTask()
        {
            Interlocked.Increment(ref completedTaskCount);
        }
    }

    /// <summary>The messages of an applied synchronization.</summary>
    public class SyncConnectionLog
    {
        private readonly List<string> messages = new List<string>();

        public string Message => string.Join("\n", messages);

        public void AddMessage(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                messages.Add(message);
            }
        }
    }
}
