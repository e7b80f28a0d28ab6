/*
 * Runs port-knock sequences through one shared PortKnockClient and appends its log lines to a
 * file. Knock builds the client from the knock info, hooks its completion and log events, clears
 * SequenceCompleted and starts knocking. On completion, EndSequence is queued through
 * ThreadManager; it sets SequenceCompleted and disposes the client. The static client and flag are
 * shared by every caller, so each Knock replaces the client reference held here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PortKnockManager
    {
        private const string LOG_PATH = "PortKnocks.log";

        public static bool SequenceCompleted { get; set; }

        private static PortKnockClient client;

        /// <summary>
        /// The log file goes in the configured application log folder when that is set and exists,
        /// otherwise in the current options directory.
        /// </summary>
        private static string LogPath => FileUtils.Combine(
            !string.IsNullOrEmpty(OptionManager.Options.ApplicationLogPath) &&
            System.IO.Directory.Exists(OptionManager.Options.ApplicationLogPath)
                ? OptionManager.Options.ApplicationLogPath
                : FileManager.CurrentOptionDirectory, LOG_PATH);

        /// <summary>
        /// Can also be called directly to mark the sequence done; the null-conditional covers a
        /// call made before any Knock.
        /// </summary>
        public static void EndSequence()
        {
            SequenceCompleted = true;
            client?.Dispose();
        }

        /// <summary>
        /// Orders knocks by SortPriority and maps each one to a client knock; a null or empty array
        /// gives an empty sequence. The query is lazy, and Knock materializes it with ToArray.
        /// </summary>
        public static IEnumerable<PortKnockClient.Knock> GenerateKnockSequence(PortKnock[] knocks)
        {
            if (!knocks.IsNullOrEmpty())
            {
                return knocks
                    .OrderBy(x => x.SortPriority)
                    .Select(knock => new PortKnockClient.Knock(ToNativePortType(knock.ProtocolType), knock.Port));
            }

            return new PortKnockClient.Knock [] {};
        }

        public static void Knock(PortKnockInfo knockInfo)
        {
            client = new PortKnockClient
            {
                Host = knockInfo.Host,
                KnockSequence = GenerateKnockSequence(knockInfo.Knocks).ToArray(),
                VerboseLevel = knockInfo.VerboseLevel,
                Interval = knockInfo.Interval,
                InternetProtocol = ToNetworkFamilyHint(knockInfo.Protocol)
            };

            client.Completed += Client_OnCompleted;
            client.Log += Client_OnLog;
            // Reset before starting, so the flag reads false until EndSequence runs for this
            // client.
            SequenceCompleted = false;
            client.BeginKnock();
        }

        private static void Client_OnCompleted(object sender, EventArgs e)
        {
            ThreadManager.BeginInvoke(EndSequence);
        }

        private static void Client_OnLog(object sender, LogType type, string message)
        {
            // Each message gets a trailing CRLF if it lacks one, so entries land on separate lines
            // of the file.
            ThreadManager.BeginInvoke(() =>
            {
                if (!message.EndsWith("\r\n"))
                {
                    message += "\r\n";
                }

                LogManager.LogToFile(LogPath, message);
            });
        }

        private static PortKnockClient.PortType ToNativePortType(PortKnockProtocolType type)
        {
            // Any type other than UDP knocks over TCP.
            if (type == PortKnockProtocolType.UDP)
            {
                return PortKnockClient.PortType.UDP;
            }

            return PortKnockClient.PortType.TCP;
        }

        private static NetworkFamilyHint ToNetworkFamilyHint(InternetProtocol protocol)
        {
            // Default or any unlisted value lets the client use either address family.
            switch (protocol)
            {
                case InternetProtocol.IPv4:
                    return NetworkFamilyHint.WTS_PROTOCOL_HINT_INET;
                case InternetProtocol.IPv6:
                    return NetworkFamilyHint.WTS_PROTOCOL_HINT_INET6;
                default:
                    return NetworkFamilyHint.WTS_PROTOCOL_HINT_ANY;
            }
        }
    }
}
