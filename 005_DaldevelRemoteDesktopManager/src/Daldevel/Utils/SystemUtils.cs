namespace Daldevel.Utils
{
    using System;

    /// <summary>
    /// Facts about the running process and operating system.
    /// </summary>
    public static class SystemUtils
    {
        /// <summary>
        /// True for a 32-bit process.
        /// </summary>
        public static bool RunningInX86 => IntPtr.Size == 4;

        /// <summary>
        /// True when the session is a remote (terminal services) session.
        /// </summary>
        public static bool IsRunningInTerminalServices => System.Windows.Forms.SystemInformation.TerminalServerSession;

        public static bool IsWindowsXPOrBetter => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(5, 1);

        /// <summary>
        /// True when the process runs with administrator rights (root on Unix).
        /// </summary>
        public static bool IsElevatedPrivilege
        {
            get
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
                {
                    return Mono.Unix.Native.Syscall.geteuid() == 0;
                }

                using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
                {
                    return new System.Security.Principal.WindowsPrincipal(identity).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
                }
            }
        }
    }
}
