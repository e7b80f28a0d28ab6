/*
 * Runs scheduled callbacks from an external tick counter. Each Tick call increments TickCount,
 * runs the due actions, then ticks EmbeddedViewService and DataSourceService. Two kinds of entry
 * share one list: a TickAction fires once when TickCount reaches its FireTick and is then removed,
 * and a RepeatTickAction counts calls and fires every IntervalTick ticks. All list access happens
 * under a lock on the list itself, and actions run outside the lock from a snapshot. Each action
 * runs either on the thread pool through ThreadManager.Execute or inline on the thread that called
 * Tick.
 */
using System;

using System.Linq;
using System.Collections.Generic;


namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;
   
    public static class TickManager
    {
         /// <summary>
         /// Common base holding the callback and whether it is handed to the thread pool.
         /// </summary>
         public class BaseTickAction
        {
            public System.Action Action { get; set; }

            public bool ExecuteInThread { get; set; }
        }

        public class RepeatTickAction : BaseTickAction
        {
            public int IntervalTick { get; set; }
            /// <summary>
            /// Ticks seen since the last run or Reset. Only the tick loop and Reset change it.
            /// </summary>
            private int tickCounter;

            public string Name { get; set; }
          

            public void Reset()
            {
                this.tickCounter = 0;
            }

            /// <summary>
            /// Resets the counter when it fires. With IntervalTick 3 and IncrementTick called
            /// first, ticks 1 and 2 return false and tick 3 returns true, then the cycle starts
            /// again.
            /// </summary>
            internal bool CanExecute()
            {
                if (this.tickCounter >= this.IntervalTick)
                {
                    this.tickCounter = 0;
                    return true;
                }

                return false;
            }

            internal void IncrementTick()
            {
                this.tickCounter++;
            }
        }

        public class TickAction : BaseTickAction
        {
            /// <summary>
            /// An absolute tick number compared with TickCount, not a delay measured from when the
            /// action is added.
            /// </summary>
            public int FireTick { get; set; }
        }

        private static readonly List<BaseTickAction> tickActions;

        public static int TickCount { get; private set; }

        static TickManager()
        {
            tickActions = new List<BaseTickAction>();
        }

        /// <summary>
        /// A tick of zero or less adds nothing, and a tick below minTick is raised to it: tick 2
        /// with minTick 5 gives IntervalTick 5. Duplicate names are not rejected.
        /// </summary>
        public static void AddRepeatTickAction(string name, int tick, int minTick, System.Action action, bool executeInThread = true)
        {
            if (tick <= 0)
            {
                return;
            }

            lock (TickManager.tickActions)
            {
                if (tick < minTick)
                {
                    tick = minTick;
                }

                var repeatTickAction = new TickManager.RepeatTickAction()
                {
                    Name = name,
                    IntervalTick = tick,
                    Action = action,
                    ExecuteInThread = executeInThread,

                };

                TickManager.tickActions.Add(repeatTickAction);
            }
        }

        /// <summary>
        /// tick is not validated; a value at or below the current TickCount fires on the next Tick.
        /// </summary>
        public static void AddTickAction(int tick, System.Action action, bool executeInThread = true)
        {
            lock (TickManager.tickActions)
            {

                TickManager.tickActions.Add(new TickManager.TickAction()
                {
                    FireTick = tick,
                    Action = action,
                    ExecuteInThread = executeInThread,
                    
                });
            }
        }


        /// <summary>
        /// Only the first repeating entry with the given name is reset, so its next run comes a
        /// full interval later. A null or empty name does nothing.
        /// </summary>
        public static void ResetTickCounter(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            lock (TickManager.tickActions)
            {

                foreach (var tickAction in TickManager.tickActions)
                {
                    if (tickAction is TickManager.RepeatTickAction repeat && (repeat.Name == name) )
                    {
                        repeat.Reset();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The count is raised before actions run, so a TickAction with FireTick 1 fires on the
        /// first call.
        /// </summary>
        public static void Tick()
        {
            TickManager.TickCount++;
            TickManager.ExecuteTickActions();

            Kernel.EmbeddedViewService.Tick();
            Kernel.DataSourceService.Tick();
        }

        private static void ExecuteTickActions()
        {
            // The copy is taken under the lock so the loop runs without holding it. Entries added
            // meanwhile are picked up on the next Tick.
            TickManager.BaseTickAction[] actions = null;
            lock (TickManager.tickActions)
            {
                if (TickManager.tickActions.Any())
                {
                    actions = TickManager.tickActions.ToArray();
                }
            }

            if (actions != null)
            {
                foreach (BaseTickAction tickAction in actions)
                {
                    if (tickAction is TickAction normalAction)
                    {
                        if (normalAction.FireTick <= TickManager.TickCount)
                        {
                            lock (TickManager.tickActions)
                            {
                                // Removed before it runs, so a one-shot action runs once even if
                                // it is slow or throws.
                                TickManager.tickActions.Remove(tickAction);
                            }
                            
                            if (normalAction.ExecuteInThread)
                            {
                               Managers.ThreadManager.Execute(normalAction.Action);
                            }
                            else
                            {
                                // Runs inline: an exception here leaves Tick and skips the
                                // remaining actions in this pass and the service ticks.
                                normalAction.Action();
                            }
                        }
                    }

                    if (tickAction is RepeatTickAction repeatAction)
                    {
                        repeatAction.IncrementTick();

                        if (repeatAction.CanExecute())
                        {
                            if (repeatAction.ExecuteInThread)
                            {
                                Managers.ThreadManager.Execute(repeatAction.Action);
                            }
                            else
                            {
                                // Inline as well, with the same effect on the rest of the pass if
                                // it throws.
                                repeatAction.Action();
                            }
                        }
                    }
                }
            }
        }
    }
}
