using System.Collections.Generic;
using Client.Interfaces;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Passes option changes to registered listeners and keeps changes some listeners were not
    /// ready for, then sends them when those listeners signal ready.
    /// </summary>
    public static class OptionChangeManager
    {
        /// <summary>
        /// Send the changes to the dispatcher who are already ready and keep the other to dispatch them when they are ready
        /// </summary>
        /// <param name="sender">Who changed the option</param>
        /// <param name="optionName">Option which was changed</param>
        /// <param name="option">The changed option</param>
        public static void SignalChanges(object sender, string optionName, object option)
        {
            var change = new OptionChange(sender, optionName, option);

            // A change reaches every ready listener at once; if any listener is not ready, the
            // change is kept so it can be replayed later.
            if (!SendChange(change))
            {
                canClearChangesBuffer = false;
                changes.Add(change);
            }
            else
            {
                // Once a change reaches every listener, nothing kept is still needed, so the
                // buffer is emptied.
                canClearChangesBuffer = true;
                changes.Clear();
            }
        }

        /// <summary>
        /// Sends all the option changes to the dispatcher first signaled, example: Trusted Cipher Suites being modified before Native FIPS is enabled
        /// </summary>
        public static void SignalDispatcherReady(IOptionChangeDispatcher sender)
        {
            // The flag is set before replay so later changes go straight to this listener.
            sender.IsReady = true;
            // Replays every kept change in the order it was signaled, so a listener that becomes
            // ready late sees earlier changes first.
            SendAllChanges(sender);
        }

        /// <summary>
        /// Registers a dispatcher
        /// </summary>
        /// <param name="dispatcher">The dispatcher to append</param>
        /// <param name="ready">Is the dispatcher ready immediately</param>
        public static void RegisterDispatcher(IOptionChangeDispatcher dispatcher, bool ready = true)
        {
            dispatcher.IsReady = ready;
            dispatchers.Add(dispatcher);
        }

        /// <summary>
        /// Unregisters a dispatcher
        /// </summary>
        /// <param name="dispatcher">The dispatcher to remove</param>
        public static void UnregisterDispatcher(IOptionChangeDispatcher dispatcher)
        {
            dispatchers.Remove(dispatcher);
        }

        /// <returns>True if change was sent to dispatchers's ready</returns>
        private static bool SendChange(OptionChange change)
        {
            // Despite its name, this stays true only when no listener was skipped; with no
            // listeners registered it is true.
            var sentAtLeastOne = true;

            foreach (var dispatcher in dispatchers)
            {
                if (!dispatcher.IsReady)
                {
                    sentAtLeastOne = false;
                    continue;
                }

                dispatcher.DispatchSignal(change.Sender, change.OptionName, change.Option);
            }

            return sentAtLeastOne;
        }

        private static void SendAllChanges(IOptionChangeDispatcher dispatcher)
        {
            foreach (var change in changes)
            {
                dispatcher.DispatchSignal(change.Sender, change.OptionName, change.Option);
            }

            // Kept changes stay while the last signal still missed a listener, so other listeners
            // that become ready later can also receive them.
            if (canClearChangesBuffer)
            {
                changes.Clear();
            }
        }

        private static readonly List<IOptionChangeDispatcher> dispatchers = new List<IOptionChangeDispatcher>();
        private static readonly List<OptionChange> changes = new List<OptionChange>();

        private static bool canClearChangesBuffer = true;
    }

    internal class OptionChange
    {
        public object Sender { get; private set; }
        public string OptionName { get; private set; }
        public object Option { get; private set; }

        public OptionChange(object sender, string optionName, object option)
        {
            Sender = sender;
            OptionName = optionName;
            Option = option;
        }
    }
}
