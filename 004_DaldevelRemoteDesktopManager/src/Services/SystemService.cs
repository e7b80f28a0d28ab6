/*
 * Reports system details through ISystemService. Most values are read from SystemManager, while
 * the OS support check and the OS description are computed here for a Unix host.
 */
using System.Diagnostics;
using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class SystemService : ISystemService
    {
        public string AssemblyCompany => SystemManager.AssemblyCompany;

        public string AssemblyVersion => SystemManager.AssemblyVersion;

        public string DotNetRunTime => SystemManager.DotNetRunTime;

        public bool IsDevelopmentComputer => SystemManager.IsDevelopmentComputer;

        /// <summary>
        /// This client is built for Linux: the operating system is supported when it is a Unix.
        /// </summary>
        public bool IsSupportedOS => Environment.OSVersion.Platform == PlatformID.Unix;

        public string OSInfo
        {
            get
            {
                // Each read of OSInfo starts a new lsb_release -a process and blocks until that
                // process exits, so repeated reads repeat that work.
                Process proc = new Process
                {
                    StartInfo =
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        FileName = "lsb_release",
                        Arguments = "-a",
                    }
                };

                proc.Start();

                // All output is read before WaitForExit, which avoids a deadlock when the
                // redirected pipe's buffer fills.
                string output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                // Tabs are removed and newlines become commas, so "Release:\t1.0\n" turns into
                // "Release:1.0,", and the kernel text is appended after that trailing comma.
                output = output.Replace("\t", string.Empty);
                output = output.Replace("\n", ",");
                output = output + "Kernel:" + Client.SystemHelper.OSVersion;
                return output;
            }
        }

        public Process Process => SystemManager.Process;

        public string RunningArchitectureBit => SystemManager.RunningArchitectureBit;

        public string ServiceName => "SystemService";
    }
}
