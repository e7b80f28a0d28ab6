namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Manager class for handling wait progress UI interactions
    /// </summary>
    public static class WaitProgressManager
    {
        /// <summary>
        /// Hides the wait progress indicator
        /// </summary>
        public static void HideWaitProgress()
        {
            // Hiding is delegated entirely to the UI service.
            Daldevel.RemoteDesktopManager.Kernel.Kernel.UIService.HideWaitProgress();
        }

        /// <summary>
        /// Shows a wait progress indicator with the specified text
        /// </summary>
        /// <param name="text">The text to display in the progress indicator</param>
        /// <param name="delay">Optional delay passed to the UI service (0 uses the overload without a delay)</param>
        public static void ShowWaitProgress(string text, int delay = 0)
        {
            // Only exactly zero selects the overload without a delay; any other value, negative
            // ones included, is handed to the UI service unchanged.
            if (delay == 0)
            {
                Daldevel.RemoteDesktopManager.Kernel.Kernel.UIService.ShowWaitProgress(text);
            }
            else
            {
                Daldevel.RemoteDesktopManager.Kernel.Kernel.UIService.ShowWaitProgress(text, delay);
            }
        }
    }
}
