/*
 * Exposes application options from OptionService. This covers the current options object, the
 * option extension and a loaded flag, plus calls to load defaults, save, back up the current
 * option file name and register a handler through AddBeforeSaveAllOptionExtension.
 */
using System;
using System.Collections.Concurrent;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class OptionManager
    {
        internal static OptionExtension OptionExtension
        {
            get
            {
                return OptionService.OptionExtension;
            }
        }

        internal static IOption Options
        {
            get
            {
                return OptionService.Options;
            }
        }

        /// <summary>
        /// Read-write; setting it writes OptionService.OptionsLoaded directly, so every reader of
        /// the flag sees the change.
        /// </summary>
        internal static bool OptionsLoaded
        {
            get
            {
                return OptionService.OptionsLoaded;
            }
            set
            {
                OptionService.OptionsLoaded = value;
            }
        }

        internal static void BackupCurrentOptionFileName()
        {
            OptionService.BackupCurrentOptionFileName();
        }

        internal static void LoadDefaultOption()
        {
            OptionService.LoadDefaultOption();
        }

        /// <summary>
        /// forceSave defaults to false, so SaveOptions() sends false.
        /// </summary>
        internal static void SaveOptions(bool forceSave = false)
        {
            OptionService.SaveOptions(forceSave);
        }

        /// <summary>
        /// The handler delegate is passed on as given, and this class keeps no reference to it.
        /// </summary>
        internal static void AddBeforeSaveAllOptionExtension(EventHandler beforeSaveAllOptionExtension)
        {
            OptionService.AddBeforeSaveAllOptionExtension(beforeSaveAllOptionExtension);
        }
    }
}
