using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Static holder for one shared linker, so Start and Stop always act on the same listener
    /// instance.
    /// </summary>
    public static class HttpBrowserLinkerManager
    {
        private static readonly HttpBrowserLinker linker = new HttpBrowserLinker();

        /// <summary>
        /// Gets the linker singleton.
        /// </summary>
        public static HttpBrowserLinker Linker
        {
            get { return HttpBrowserLinkerManager.linker; }
        }

        /// <summary>
        /// Starts the RDM http/webserver to communicate with chrome and firefox browser extension.
        /// </summary>
        public static void Start()
        {
            try
            {
                // When the option disables the linker, Start returns without creating a listener;
                // Stop is still safe to call afterwards.
                if (OptionManager.Options.DisableHttpLinker)
                {
                    return;
                }

                Linker.Start();
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a failed listener start never stops the caller.
                LogManager.LogDebug(ex, false, true);
            }
        }

        /// <summary>
        /// Stops the RDM http/webserver that was listening to communicate with chrome and firefox browser extension.
        /// </summary>
        public static void Stop()
        {
            try
            {
                Linker.Stop();
            }
            catch (Exception ex)
            {
                // Errors while stopping are logged and swallowed, matching Start.
                LogManager.LogDebug(ex, false, true);
            }
        }
    }
}
