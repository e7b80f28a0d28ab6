/*
 * Loads and saves a layout object of any type in the current option layout file through
 * SerializationManager, logging failures silently instead of throwing them.
 */
using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services.Managers
{
    public static class LayoutManager
    {
        public static T LoadLayout<T>()
        {
            if (File.Exists(FileManager.CurrentOptionLayoutFileName))
            {
                try
                {
                    return (T)SerializationManager.LoadObjectFromFile(FileManager.CurrentOptionLayoutFileName, typeof(T));
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                }
            }

            // A missing file and a failed load or cast both end here, returning default(T), which
            // is null for reference types.
            return default(T);
        }

        public static void SaveLayout<T>(T obj )
        {
            try
            {
                SerializationManager.SaveObjectToFile(FileManager.CurrentOptionLayoutFileName, obj);
            }
            catch (System.Exception ex)
            {
                // The error is logged and swallowed, so the caller cannot tell whether the save
                // succeeded.
                LogManager.LogSilentError(ex);
            }
        }
    }
}
