/*
 * Exposes a settable IsPowerShell flag and OpenCmdLet, which always throws
 * PlatformNotSupportedException, so callers cannot use it to open anything.
 */
using System;
using Microsoft.Win32;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PowerShellManager
    {
        private const string ModuleName = "ModuleName";

        private const string RemoteDesktopManagerSnapInPath = @"SOFTWARE\Wow6432Node\Microsoft\PowerShell\1\PowerShellSnapIns\{0}";

        public static bool IsPowerShell { get; set; }

        public static void OpenCmdLet()
        {
            throw new PlatformNotSupportedException();
        }
    }
}
