/*
 * Gives the base keyboard simulator a dispatcher that forwards input records to the current
 * embedded view, drops them when there is none, and always reports zero.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business;

namespace Client
{
    public class KeyboardSimulator : BaseKeyboardSimulator
    {
        public KeyboardSimulator() : base(new LinuxInputMessageDispatcher())
        {
        }

        private class LinuxInputMessageDispatcher : IInputMessageDispatcher
        {
            public uint DispatchInput(INPUT[] inputs)
            {
                var embedded = EmbeddedViewManager.CurrentEmbeddedView;
                embedded?.DispatchInput(inputs);

                return 0;
            }
        }
    }
}
