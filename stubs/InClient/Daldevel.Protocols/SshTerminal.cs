// Stands in for the SSH terminal of the Daldevel.Protocols library (not available): it keeps the
// connection settings it is given, but holds no SSH engine, so Connect reports in the terminal that
// the connection cannot be made and fails.
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.Protocols
{
    public delegate void TerminalLogEventHandler(object sender, LogType type, string message);

    public delegate SecretString NeedPasswordEventHandler(object sender);

    public delegate void SshInteractiveEventHandler(object sender, SshInteractive interactive);

    public delegate SshServerAuthenticationResponse SshServerAuthenticationEventHandler(object sender, SshServerAuthenticationCode code, string fingerprint);

    public enum SshServerAuthenticationCode
    {
        UnknownHost,
        HostKeyChanged
    }

    public enum SshServerAuthenticationResponse
    {
        Cancel,
        Accept,
        AcceptAll,
        AcceptAlways,
        AcceptOnce,
        Continue,
        ContinueAndSave,
        Decline,
        Once,
        Persistent
    }

    /// <summary>
    /// The questions of a keyboard-interactive login; the handler fills in each Response.
    /// </summary>
    public class SshInteractive
    {
        public List<SshInteractivePrompt> Prompts { get; } = new List<SshInteractivePrompt>();
    }

    public class SshInteractivePrompt
    {
        public string Response { get; set; }

        public string Text { get; set; }
    }

    public class SshTerminal : Gtk.ScrolledWindow
    {
        private readonly List<string> tunnels = new List<string>();

        public SshTerminal()
        {
            Add(TerminalControl);
        }

        public event EventHandler Connected;

        public event EventHandler Disconnected;

        public event TerminalLogEventHandler Log;

        public event NeedPasswordEventHandler NeedPassword;

        public event SshInteractiveEventHandler SshInteractive;

        public event SshServerAuthenticationEventHandler SshServerAuthentication;

        public bool AgentForwarding { get; set; }

        public CompletionCode DisconnectionReason { get; private set; } = CompletionCode.Success;

        public string ExpectedPasswordPrompt { get; set; }

        public bool GssapiAuthentication { get; set; }

        public bool GssapiDelegation { get; set; }

        public string Host { get; set; }

        public bool InteractiveAuthOnTerminal { get; set; }

        public NetworkFamilyHint InternetProtocol { get; set; }

        public string JumpHost { get; set; }

        public string JumpKeyData { get; set; }

        public SecretString JumpKeyFilePassword { get; set; }

        public string JumpKeyFilePath { get; set; }

        public SecretString JumpPassword { get; set; }

        public int JumpPort { get; set; }

        public string JumpUser { get; set; }

        public string KeyData { get; set; }

        public SecretString KeyFilePassword { get; set; }

        public string KeyFilePath { get; set; }

        public bool LogToTerminal { get; set; } = true;

        public SecretString Password { get; set; }

        public int Port { get; set; } = 22;

        public string ProxyHost { get; set; }

        public SecretString ProxyPassword { get; set; }

        public int ProxyPort { get; set; }

        public ProxyResolveHint ProxyResolveHint { get; set; }

        public ProxyType ProxyType { get; set; }

        public string ProxyUser { get; set; }

        public string RemoteCommand { get; set; }

        public bool TcpKeepAlive { get; set; }

        public VT100Terminal TerminalControl { get; } = new VT100Terminal();

        public bool UseAgent { get; set; }

        public string User { get; set; }

        public short VerboseLevel { get; set; }

        public string X11Authentication { get; set; }

        public string X11AuthorityFile { get; set; }

        public string X11Display { get; set; }

        public bool X11Forwarding { get; set; }

        public void AddDynamicTunnel(int sourcePort, string source)
        {
            tunnels.Add($"D {source}:{sourcePort}");
        }

        public void AddForwardTunnel(int sourcePort, string source, int destinationPort, string destination)
        {
            tunnels.Add($"L {source}:{sourcePort} -> {destination}:{destinationPort}");
        }

        public void AddReverseTunnel(int sourcePort, string source, int destinationPort, string destination)
        {
            tunnels.Add($"R {source}:{sourcePort} -> {destination}:{destinationPort}");
        }

        public void ClearAllTunnels()
        {
            tunnels.Clear();
        }

        /// <summary>
        /// There is no SSH engine: the attempt is logged and shown, and fails.
        /// </summary>
        public bool Connect()
        {
            string message = $"SSH connection to {User}@{Host}:{Port} is not available: no SSH engine is installed.";
            Log?.Invoke(this, LogType.Error, message);
            if (LogToTerminal)
            {
                TerminalControl.WriteLine(message);
            }

            DisconnectionReason = CompletionCode.ConnectionFailed;
            return false;
        }

        public void Disconnect()
        {
        }

        /// <summary>
        /// Types the text into the session (a script's commands).
        /// </summary>
        public void Send(string text)
        {
            TerminalControl.Send(text);
        }
    }
}
