/*
 * Data holder for a remote command run over a Wayk session: the session handle, command text and
 * name, collected output and execution type.
 */
using System;

using Daldevel.RemoteDesktopManager;

namespace Client.Views.Controls.WaykNow
{
    public class RemoteCommand
    {
        public nint Session { get; set; }

        public string Command { get; set; }

        public string CommandName { get; set; } = string.Empty;

        public string Output { get; set; } = string.Empty;

        public WaykRemoteExecutionType Type { get; set; }
    }
}
