/*
 * Gathers application-wide state and lifecycle steps in one static class: start time, platform and
 * edition checks, a per-installation identifier, shutdown cleanup and event pumping. The static
 * constructor records the start time that RunningSinceText later measures against. ApplicationName
 * and the edition checks read the descriptor of the active client on every access, so they follow
 * whatever client the application service holds at that moment. The installation identifier is
 * loaded from the option extension and checked against a SHA-512 hash tied to the machine name.
 * When the check fails it is regenerated and saved, and it is then cached for the rest of the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public static class ApplicationManager
    {
        #region Variables
        /// <summary>
        /// Set once by the static constructor. StartDateTime exposes it, and RunningSinceText
        /// subtracts it from the current time.
        /// </summary>
        private static readonly DateTime startDateTime;

        /// <summary>
        /// Both fields are filled on the first ApplicationInstallUniqueID read and reused after
        /// that. While the cached ID is empty, each read repeats the load and the check.
        /// </summary>
        private static string applicationInstallIdHash;
        private static string applicationInstallUniqueID;
        #endregion

        static ApplicationManager()
        {
            startDateTime = DateTime.Now; // Important to be done first
            InDesign = true;
        }

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
        static extern bool AXIsProcessTrustedWithOptions(IntPtr options);

        public static bool DesignMode { get; internal set; } = true;

        public static string ApplicationName => Descriptor.ApplicationName;

        /// <summary>
        /// Builds a new array on every read, in a fixed order: connection types, then session
        /// tools, then credential types. Nothing is deduplicated, so a descriptor listed by two
        /// managers appears twice.
        /// </summary>
        public static IConnectionTypeDescriptor[] ConnectionTypeDescriptors
        {
            get
            {
                List<IConnectionTypeDescriptor> connectionTypeDescriptors = new List<IConnectionTypeDescriptor>();
                connectionTypeDescriptors.AddRange(ConnectionTypeManager.Descriptors);
                connectionTypeDescriptors.AddRange(SessionToolTypeManager.Descriptors);
                connectionTypeDescriptors.AddRange(CredentialTypeManager.Descriptors);

                return connectionTypeDescriptors.ToArray();
            }
        }

        public static string ApplicationInstallUniqueID
        {
            get
            {
                if (String.IsNullOrEmpty(applicationInstallUniqueID))
                {
                    applicationInstallUniqueID = OptionManager.OptionExtension.InstallationID;
                    applicationInstallIdHash = OptionManager.OptionExtension.InstallationIDHash;

                    //Check file content integrity
                    string computerName = Environment.MachineName;

                    string fileHash;
                    using (SHA512 sha512Hash = new SHA512Managed())
                    {
                        // The hash covers the ID plus the machine name. Copying the options to
                        // another computer, renaming the machine, or editing either stored value
                        // makes the comparison below fail.
                        fileHash = GetStringFromHash(sha512Hash.ComputeHash(Encoding.UTF8.GetBytes(applicationInstallUniqueID + computerName)));
                    }

                    if (applicationInstallIdHash != fileHash) //Save new installation id if the content integrity is invalid
                    {
                        // A fresh GUID replaces the stored ID and its hash is recomputed the same
                        // way. Both are then written back so the next start passes the check.
                        applicationInstallUniqueID = Guid.NewGuid().ToString();

                        using (SHA512 sha512Hash = new SHA512Managed())
                        {
                            applicationInstallIdHash = GetStringFromHash(sha512Hash.ComputeHash(Encoding.UTF8.GetBytes(applicationInstallUniqueID  + computerName)));
                        }

                        OptionManager.OptionExtension.InstallationID = applicationInstallUniqueID;
                        OptionManager.OptionExtension.InstallationIDHash = applicationInstallIdHash;
                        OptionManager.SaveOptionExtension();
                    }
                }

                return applicationInstallUniqueID;
            }
        }

        public static ApplicationDescriptor Descriptor => Services.Application.ActiveClient.ApplicationDescriptor;

        public static bool InDesign { get; internal set; }

        public static int InitialHttpBrowserLinkerPort { get; set; }

        public static bool InitialSupportsAutomaticGraphicsSwitching { get; set; }

        /// <summary>
        /// Both flags come from the same check, so exactly one of them is true.
        /// </summary>
        public static bool Is32Bit => SystemUtils.RunningInX86;

        public static bool Is64Bit => !SystemUtils.RunningInX86;

        public static bool IsAgent => (Descriptor.ApplicationType == ApplicationType.Agent);

        public static bool IsClosing { get; set; }

        public static bool IsMac
        {
            get
            {
                int platform = (int)Environment.OSVersion.Platform;
                return platform == (int)PlatformID.Unix || platform == (int)PlatformID.MacOSX || platform == 128;
            }
        }

        public static bool IsRemoteDesktopManager => (Descriptor.ApplicationType == ApplicationType.RemoteDesktopManager);

        public static string MemoryUsageText => string.Format(UIResources.lblMemoryUsageValue, BusinessHelper.CurrentMemoryUsage, UIResources.lblMB);

        /// <summary>
        /// Measures from the time recorded by the static constructor, which runs on the first use
        /// of this class.
        /// </summary>
        public static string RunningSinceText => string.Format(UIResources.lblRunningSinceValue, FormatManager.FormatTimeSpan(DateTime.Now - StartDateTime));

        public static DateTime StartDateTime => startDateTime;

        public static string Version => SystemManager.AssemblyVersion;

        /// <summary>
        /// Runs shutdown cleanup in order: clears the temporary directory while keeping the one
        /// listed subfolder, forces any pending backup, then logs off data sources.
        /// </summary>
        public static void Dispose()
        {
            var path = FileManager.TempDirectory;
            Daldevel.Utils.FileUtils.DeleteDirectory(
                path,
                true,
                true,
                true,
                false,
                new string[0],
                new string[0],
                new[]
                {
                    //Keep sparkle
                    System.IO.Path.Combine(path, "org.sparkle-project.Sparkle"), 
                });

            //Will backup if option is set or used to skip asking it next restart
            BackupManager.ForcePendingBackup();

            try // to logoff datasources like TimeLimit.
            {
                // An exception from any data source ends the loop, so sources after it stay logged
                // in. The error is shown only on a development computer and is otherwise dropped.
                foreach (BaseConnectionDataSource dataSource in DataSourceManager.DataSources)
                {
                    if (dataSource.IsLogged)
                    {
                        dataSource.Logoff(true);
                    }
                }
            }
            catch (Exception ex)
            {
                if (SystemManager.IsDevelopmentComputer)
                {
                    UIService.ShowErrorMessage(ex.ToString(), false);
                }
            }
        }

        public static void DoEvents()
        {
            // Drains pending GTK events only when called on the main thread. From any other thread
            // it returns at once without processing anything.
            while (ThreadManager.IsMainThread && Gtk.Application.EventsPending())
            {
                Gtk.Application.RunIteration();
            }
        }

        public static void EnsureApplicationCurrentDirectory()
        {
            string sCurrentDir;

            // first try with engine location
            sCurrentDir = System.IO.Path.GetDirectoryName(FileManager.ExecutablePath);
            
            // Falls back to the executing assembly's folder when the executable path yields no
            // directory. If both give null, the result becomes an empty string.
            if (string.IsNullOrEmpty(sCurrentDir))
            {
                // try with assembly
                sCurrentDir = System.IO.Path.GetDirectoryName(SystemManager.AssemblyExecutingLocation);
            }

            Environment.CurrentDirectory = StringUtils.NullToEmpty(sCurrentDir);
        }

        public static void Exit()
        {
            Services.Application.Shutdown();
        }

        public static bool ForceExit(bool doExit = true, bool unattended = false, bool saveOpenedConnections = true, bool saveOptions = true)
        {
            Services.Application.Shutdown();
            return true;
        }

        public static void RestartApplication()
        {
        }

        #region Private methods

        /// <summary>
        /// Turns each byte into two uppercase hex digits, so a 64-byte SHA-512 hash gives a
        /// 128-character string. For example, bytes 0x0A and 0xFF become "0AFF".
        /// </summary>
        private static string GetStringFromHash(byte[] hash)
        {
            var result = new StringBuilder();

            foreach (byte t in hash)
                result.Append(t.ToString("X2"));

            return result.ToString();
        }

        #endregion
    }
}
