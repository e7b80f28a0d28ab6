// The SSH terminal of Daldevel.Protocols: SSH.NET does the protocol (password, key and keyboard-
// interactive sign-in, proxy, jump host, local/dynamic/remote tunnels); the shell's output is shown
// in TerminalControl with its escape sequences left out, and typed keys go to the shell. X11 and
// agent forwarding and GSSAPI are not offered by the library: asking for them is logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Business;
using Renci.SshNet;
using Renci.SshNet.Common;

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
        private static readonly Regex escapes = new Regex(@"\x1B(\[[0-?]*[ -/]*[@-~]|\][^\x07\x1B]*(\x07|\x1B\\)|[()][0-9A-Za-z]|[@-Z\\-_=>])|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F]|\r(?!\n)");

        private readonly List<ForwardedPort> tunnels = new List<ForwardedPort>();
        private SshClient client;
        private SshClient jump;
        private ShellStream shell;

        public SshTerminal()
        {
            Add(TerminalControl);
            TerminalControl.Input += text => shell?.Write(text);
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
            tunnels.Add(new ForwardedPortDynamic(string.IsNullOrEmpty(source) ? "127.0.0.1" : source, (uint)sourcePort));
        }

        public void AddForwardTunnel(int sourcePort, string source, int destinationPort, string destination)
        {
            tunnels.Add(new ForwardedPortLocal(string.IsNullOrEmpty(source) ? "127.0.0.1" : source, (uint)sourcePort, destination, (uint)destinationPort));
        }

        public void AddReverseTunnel(int sourcePort, string source, int destinationPort, string destination)
        {
            tunnels.Add(new ForwardedPortRemote(string.IsNullOrEmpty(source) ? "127.0.0.1" : source, (uint)sourcePort, destination, (uint)destinationPort));
        }

        public void ClearAllTunnels()
        {
            tunnels.Clear();
        }

        /// <summary>
        /// Signs in (through the jump host when one is set), starts the tunnels and the shell, and
        /// raises Connected; on failure logs why, raises Disconnected and gives false.
        /// </summary>
        public bool Connect()
        {
            try
            {
                var host = Host;
                var port = Port == 0 ? 22 : Port;
                if (!string.IsNullOrEmpty(JumpHost))
                {
                    var jumpPort = JumpPort == 0 ? 22 : JumpPort;
                    jump = new SshClient(CreateConnectionInfo(JumpHost, jumpPort, JumpUser, JumpPassword, JumpKeyFilePath, JumpKeyData, JumpKeyFilePassword, true));
                    jump.HostKeyReceived += (sender, e) => VerifyHostKey(JumpHost, jumpPort, e);
                    jump.Connect();
                    var forward = new ForwardedPortLocal("127.0.0.1", 0, host, (uint)port);
                    jump.AddForwardedPort(forward);
                    forward.Start();
                    host = "127.0.0.1";
                    port = (int)forward.BoundPort;
                }

                client = new SshClient(CreateConnectionInfo(host, port, User, Password, KeyFilePath, KeyData, KeyFilePassword, jump == null));
                client.HostKeyReceived += (sender, e) => VerifyHostKey(Host, Port == 0 ? 22 : Port, e);
                if (TcpKeepAlive)
                {
                    client.KeepAliveInterval = TimeSpan.FromSeconds(60);
                }

                LogMessage(LogType.Debug, $"Connecting to {User}@{Host}:{Port}");
                client.Connect();
                if (X11Forwarding || AgentForwarding || GssapiAuthentication)
                {
                    LogMessage(LogType.Message, "X11 forwarding, agent forwarding and GSSAPI are not available; the session goes on without them.");
                }

                foreach (var tunnel in tunnels)
                {
                    client.AddForwardedPort(tunnel);
                    tunnel.Start();
                }

                shell = client.CreateShellStream(string.IsNullOrEmpty(TerminalControl.TerminalType) ? "xterm" : TerminalControl.TerminalType, 80, 24, 800, 600, 4096);
                var stream = shell;
                void ShowOutput()
                {
                    // Takes what the stream holds, so the output that came before the handler is shown too.
                    lock (stream)
                    {
                        var text = stream.Read();
                        if (text.Length > 0)
                        {
                            TerminalControl.Write(escapes.Replace(text, string.Empty));
                        }
                    }
                }

                stream.DataReceived += (sender, e) => ShowOutput();
                ShowOutput();
                shell.Closed += (sender, e) => Disconnect();
                if (!string.IsNullOrEmpty(RemoteCommand))
                {
                    shell.WriteLine(RemoteCommand);
                }

                DisconnectionReason = CompletionCode.Success;
                Connected?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception e)
            {
                LogMessage(LogType.Error, e.Message);
                DisconnectionReason = e is SshAuthenticationException ? CompletionCode.Error : CompletionCode.ConnectionFailed;
                Close();
                Disconnected?.Invoke(this, EventArgs.Empty);
                return false;
            }
        }

        public void Disconnect()
        {
            if (client == null)
            {
                return;
            }

            Close();
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Types the text into the session (a script's commands).
        /// </summary>
        public void Send(string text)
        {
            if (shell == null)
            {
                TerminalControl.Send(text);
                return;
            }

            // A script's commands come from several workers at once, and the stream's writes are
            // not safe across threads: one at a time, as the output is read.
            lock (shell)
            {
                shell.Write(text);
            }
        }

        private void Close()
        {
            var session = client;
            client = null;
            shell?.Dispose();
            shell = null;
            session?.Dispose();
            jump?.Dispose();
            jump = null;
        }

        /// <summary>
        /// The key (file or data) when one is set, then the password (asked with NeedPassword when
        /// there is neither) and the keyboard-interactive prompts (SshInteractive).
        /// </summary>
        private ConnectionInfo CreateConnectionInfo(string host, int port, string user, SecretString password, string keyPath, string keyData, SecretString keyPassword, bool withProxy)
        {
            var methods = new List<AuthenticationMethod>();
            if (!string.IsNullOrEmpty(keyPath) || !string.IsNullOrEmpty(keyData))
            {
                var data = !string.IsNullOrEmpty(keyData) ? keyData : File.ReadAllText(keyPath);
                methods.Add(new PrivateKeyAuthenticationMethod(user, new PrivateKeyFile(new MemoryStream(Encoding.UTF8.GetBytes(data)), keyPassword?.Reveal())));
            }

            var secret = (password ?? (methods.Count == 0 ? NeedPassword?.Invoke(this) : null))?.Reveal();
            if (secret != null)
            {
                methods.Add(new PasswordAuthenticationMethod(user, secret));
            }

            var interactive = new KeyboardInteractiveAuthenticationMethod(user);
            interactive.AuthenticationPrompt += (sender, e) =>
            {
                var questions = new SshInteractive();
                questions.Prompts.AddRange(e.Prompts.Select(x => new SshInteractivePrompt { Text = x.Request }));
                SshInteractive?.Invoke(this, questions);
                foreach (var pair in e.Prompts.Zip(questions.Prompts, (prompt, answer) => new { prompt, answer }))
                {
                    pair.prompt.Response = pair.answer.Response ?? string.Empty;
                }
            };
            methods.Add(interactive);

            var proxyTypes = withProxy && !string.IsNullOrEmpty(ProxyHost) ? SshProxies.ToProxyTypes(ProxyType) : ProxyTypes.None;
            if (proxyTypes == ProxyTypes.None)
            {
                return new ConnectionInfo(host, port, user, methods.ToArray());
            }

            return new ConnectionInfo(host, port, user, proxyTypes, ProxyHost, ProxyPort, ProxyUser, ProxyPassword?.Reveal(), methods.ToArray());
        }

        private void LogMessage(LogType type, string message)
        {
            if (type == LogType.Debug && VerboseLevel <= 0)
            {
                return;
            }

            Log?.Invoke(this, type, message);
            if (LogToTerminal && type != LogType.Debug)
            {
                TerminalControl.WriteLine(message);
            }
        }

        /// <summary>
        /// A remembered key passes; an unknown or changed one is put to SshServerAuthentication.
        /// </summary>
        private void VerifyHostKey(string host, int port, HostKeyEventArgs e)
        {
            var key = "ssh " + host + ":" + port;
            var known = KnownHosts.Read(key);
            if (known == e.FingerPrintSHA256)
            {
                e.CanTrust = true;
                return;
            }

            var code = known == null ? SshServerAuthenticationCode.UnknownHost : SshServerAuthenticationCode.HostKeyChanged;
            var response = SshServerAuthentication?.Invoke(this, code, e.FingerPrintSHA256) ?? SshServerAuthenticationResponse.Cancel;
            if (response == SshServerAuthenticationResponse.Persistent || response == SshServerAuthenticationResponse.AcceptAlways || response == SshServerAuthenticationResponse.ContinueAndSave)
            {
                KnownHosts.Write(key, e.FingerPrintSHA256);
            }

            e.CanTrust = response != SshServerAuthenticationResponse.Cancel && response != SshServerAuthenticationResponse.Decline;
        }
    }
}
