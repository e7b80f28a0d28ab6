/*
 * Application-wide contract covering a two-phase start-up, normal and forced exit, and read-only
 * facts such as name, version, descriptor, bitness, connectivity, memory, uptime text and
 * profiling state.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Client;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IApplicationService : IService
    {
        void DoEvents();
        void Exit();
        /// <summary>
        /// All four flags are optional, so ForceExit() means doExit true, unattended false,
        /// saveOpenedConnections true and saveOptions true.
        /// </summary>
        bool ForceExit(bool doExit = true, bool unattended = false, bool saveOpenedConnections = true, bool saveOptions = true);
        /// <summary>
        /// Both phases receive the same argument array, but only phase one returns a value, an int?
        /// that may be null.
        /// </summary>
        int? InitializePhaseOne(string[] args);
        void InitializePhaseTwo(string[] args);
        bool IsProfileLevel(ProfilerLevel level);

        string ApplicationName
        {
            get;
        }

        IApplicationDescriptor Descriptor
        {
            get;
        }

        bool Is64Bit
        {
            get;
        }

        bool IsInternetConnected
        {
            get;
        }

        bool IsProfileEnabled
        {
            get;
        }

        bool IsRemoteDesktopManager
        {
            get;
        }

        string MemoryUsageText
        {
            get;
        }

        string RunningSinceText
        {
            get;
        }

        bool SupportAppleScript
        {
            get;
        }

        string Version {
            get;
        }
    }
}
