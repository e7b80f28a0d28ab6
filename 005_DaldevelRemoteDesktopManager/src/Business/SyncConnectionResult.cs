/*
 * Gathers the actions reported by sync tasks sharing one result and counts how many of the
 * expected TaskCount have finished. A lock guards the count and the action list, so tasks can
 * report from different threads, and readers get a copied array.
 */
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SyncConnectionResult
    {
        private readonly List<SyncConnectionAction> actions = new List<SyncConnectionAction>();
        private readonly object locker = new object();
        private readonly string repositoryId;
        private int completedTaskCount;
        
        public SyncConnectionResult(int taskCount, string dataSourceId, string repositoryId)
        {
            DataSourceId = dataSourceId;
            this.repositoryId = repositoryId;
            TaskCount = taskCount;
        }

        public int CompletedTaskCount
        {
            get
            {
                lock (locker)
                {
                    return completedTaskCount;
                }
            }
        }

        public string DataSourceId { get; private set; }

        /// <summary>
        /// Falls back to the default repository ID when none was given.
        /// </summary>
        public string RepositoryId
        {
            get
            {
                if (string.IsNullOrEmpty(repositoryId))
                {
                    return RepositoryManager.DefaultRepositoryIDString;
                }

                return repositoryId;
            }
        }

        public SyncConnectionAction[] Actions
        {
            get
            {
                lock (locker)
                {
                    return actions.ToArray();
                }
            }
        }

        public int TaskCount { get; private set; }

        public void CompleteTask(SyncConnectionAction syncActions)
        {
            lock (locker)
            {
                // The count rises even for a null action, so a task with nothing to report still
                // counts as finished.
                completedTaskCount++;
                if (syncActions == null)
                {
                    return;
                }

                actions.Add(syncActions);
            }
        }
    }
}
