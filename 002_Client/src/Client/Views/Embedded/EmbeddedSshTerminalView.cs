/*
 * Hosts an SSH terminal inside an embedded connection view and ties the terminal's events to
 * dialogs, session logging and commands sent after sign-in. Setup must run before connecting: it
 * binds the terminal to the connection, prepares the log file and subscribes the handlers that
 * UnregisterCallbacks later removes. OnConnect runs the terminal's Connect call, and
 * OnConnectCompleted reads its result. The Disconnected handler runs on the UI thread and
 * reconnects, closes the tab or does nothing. The connecting, disconnecting and reconnecting flags
 * are set by the public methods and read by the event handlers to choose among these paths.
 */
using System;
using System.IO;
using Client.Enums;
using Client.Interfaces;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;
using MsgResources = Daldevel.RemoteDesktopManager.Properties.MsgResources;

namespace Client.Views.Embedded
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public class EmbeddedSshTerminalView : BaseEmbeddedView, IDaldevelTerminalView
    {
        /// <summary>
        /// Copied from the connection's terminal settings in Setup; when true, the host key handler
        /// returns Accept without showing a dialog.
        /// </summary>
        private bool AlwaysAcceptFingerprint { get; set; }
        /// <summary>
        /// Result of terminal.Connect in OnConnect; OnConnectCompleted reports failure when it is
        /// false.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Set in OnConnect and cleared by the Connected or Disconnected handler; while it is true,
        /// Disconnect detaches the handlers itself.
        /// </summary>
        private bool connecting;
        /// <summary>
        /// Set by Disconnect so that the Disconnected handler does not close the tab when
        /// close-on-disconnect is turned on.
        /// </summary>
        private bool disconnecting;
        private string logFile;
        private bool loggingEnabled;
        private bool logPrintOutput;
        /// <summary>
        /// Set by Reconnect; the Disconnected handler then keeps the handlers attached, calls
        /// Connect again and clears the flag.
        /// </summary>
        private bool reconnecting;
        private readonly SshTerminal terminal = new SshTerminal();

        public EmbeddedSshTerminalView(EmbeddedConnectionResult result)
            : base(result)
        {
        }

        public SshTerminal Terminal
        {
            get
            {
                return this.terminal;
            }
        }

        protected override bool UseAsyncConnect { get; } = true;

        /// <summary>
        /// The flag is set before the terminal disconnects, so the Disconnected handler already
        /// sees it. If a connect is still in progress, the handlers are removed at once.
        /// </summary>
        public override void Disconnect()
        {
            base.Disconnect();
            this.disconnecting = true;
            this.terminal.Disconnect();

            if (this.connecting)
            {
                this.UnregisterCallbacks();
            }
        }

        public override void FocusContent()
        {
            this.terminal.TerminalControl.GrabFocus();
        }

        public override void Reconnect()
        {
            // Set before the terminal disconnects, so the resulting Disconnected event starts a
            // new connect instead of closing or unsubscribing.
            this.reconnecting = true;
            base.Reconnect();
            this.terminal.Disconnect();
        }

        public override bool Setup(Connection connection, OpenConnectionMode mode)
        {
            base.Setup(connection, mode);

            EmbeddedSshTerminalConnector.SetTerminal(this.terminal, this.ConnectionResult.Connection);

            this.AlwaysAcceptFingerprint = connection.Terminal.AlwaysAcceptFingerprint;
            // Runs on every setup, whether or not logging is enabled.
            SessionLogsManager.DeleteLogFile(connection);

            if (connection.Terminal.EnableLogging)
            {
                this.loggingEnabled = true;
                this.logPrintOutput = false;
                this.logFile = connection.Terminal.LogPath;

                // Only SessionLogs mode can change this; every other log mode appends to an
                // existing file.
                var append = true;
                if (connection.Terminal.LogMode == TerminalLogMode.SessionLogs)
                {
                    this.logPrintOutput = true;
                    this.terminal.TerminalControl.PrintOutput = true;

                    var overwriteMode = connection.Terminal.LogOverwriteMode;

                    // None on the connection falls back to the global terminal option.
                    if (overwriteMode == TerminalLogOverwriteMode.None)
                    {
                        overwriteMode = OptionManager.Options.Terminal.LogOverwriteMode;
                    }

                    // The buttons map to Overwrite = Yes, Append = No and Cancel. Only Yes sets
                    // append to false, so Cancel also appends and setup continues.
                    if (overwriteMode == TerminalLogOverwriteMode.Ask)
                    {
                        append = UIService.ShowYesNoCancelMessage(null,
                                     MsgResources.TheLogFileAlreadyExistsWhatDoYouWantToDo,
                                     MsgResources.OverwriteTheExistingFile,
                                     MsgResources.AppendToTheExistingFile, MsgResources.Cancel) != System.Windows.Forms.DialogResult.Yes;
                    }
                    else if (overwriteMode == TerminalLogOverwriteMode.Overwrite)
                    {
                        append = false;
                    }
                }

                // The deleted file is created again by SendLogToPath when the first message
                // arrives.
                if (!append && File.Exists(connection.Terminal.LogPath))
                {
                    File.Delete(connection.Terminal.LogPath);
                }
            }

            // This list must stay in step with UnregisterCallbacks, or a handler would remain
            // attached after the view unsubscribes.
            this.terminal.Connected += this.SshTerminalConnected;
            this.terminal.Disconnected += this.SshTerminalDisconnected;
            this.terminal.SshServerAuthentication += this.SshTerminalServerMismatch;
            this.terminal.Log += this.SshTerminalLog;
            this.terminal.NeedPassword += this.SshTerminalNeedPassword;
            this.terminal.TerminalControl.MultilineWarning += this.Terminal_OnMultilineWarning;
            this.terminal.SshInteractive += this.SshTerminalInteractive;

            NativeSshManager.SetSyntaxColoring(this.terminal.TerminalControl);

            return true;
        }

        protected override void OnConnect()
        {
            this.connecting = true;
            this.connected = this.terminal.Connect();
        }

        /// <summary>
        /// Focus moves to the terminal only after a successful connect.
        /// </summary>
        protected override bool OnConnectCompleted()
        {
            if (!this.connected)
            {
                return false;
            }

            this.FocusContent();
            return true;
        }

        protected override void OnShown()
        {
            base.OnShown();
            // The terminal widget joins the container only once the view is shown.
            this.Add(this.terminal);
            this.ShowAll();
        }

        /// <summary>
        /// Returns quietly for an empty path and for a path with no directory part, so a bare name
        /// such as "session.log" is never written. A missing directory or file is created and then
        /// checked again. Any exception goes to LogManager instead of reaching the terminal. The
        /// type argument does not affect the output.
        /// </summary>
        private void SendLogToPath(string logPath, string message, LogType type)
        {
            if (string.IsNullOrEmpty(logPath))
            {
                return;
            }

            string directoryName = System.IO.Path.GetDirectoryName(logPath);

            if (string.IsNullOrEmpty(directoryName))
            {
                return;
            }

            try
            {
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);

                    if (!Directory.Exists(directoryName))
                    {
                        return;
                    }
                }

                if (!File.Exists(logPath))
                {
                    using (var file = File.Create(logPath))
                    {
                        file.Close();
                    }

                    if (!File.Exists(logPath))
                    {
                        return;
                    }
                }

                string text;

                // Gives "[<short date> <long time>] message" in the current culture's formats. No
                // line break is added, so each entry's line ending comes from the message itself.
                text = "[" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "] " +
                       message;

                using (var streamWriter = File.AppendText(logPath))
                {
                    streamWriter.Write(text);
                    streamWriter.Close();
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
            }
        }

        private void SshTerminalConnected(object sender, EventArgs args)
        {
            // When the connection carries inline key data, the file at PrivateKeyFileName is
            // deleted as soon as the session is up.
            if (!string.IsNullOrEmpty(this.Connection.Terminal.PrivateKeyData) &&
                File.Exists(this.Connection.Terminal.PrivateKeyFileName))
            {
                File.Delete(this.Connection.Terminal.PrivateKeyFileName);
            }

            if (this.Connection == null)
            {
                return;
            }

            // PuTTY connections in sub-mode 0 send their commands through the descriptor; every
            // other connection runs the after-connect macros instead.
            if (this.Connection.ConnectionType == ConnectionType.Putty && this.Connection.SubMode == 0)
            {
                PuttyConnectionTypeDescriptor.SendCommands(this.Connection);
            }
            else if (this.Connection.Terminal != null && !this.Connection.Terminal.AfterConnectMacros.IsNullOrEmpty())
            {
                foreach (var command in this.Connection.Terminal.AfterConnectMacros)
                {
                    var cmd = command;

                    // Example: with three macros and a delay of 500, each is sent with {ENTER}
                    // when that option is on, and the loop sleeps for at least 1.5 seconds in
                    // total.
                    if (this.Connection.Terminal.AfterConnectMacroEnterAfterCommand)
                    {
                        cmd += "{ENTER}"; // Append {ENTER}
                    }

                    SendKeyService.Send(cmd, 200, this.Connection.Terminal.AfterConnectMacroDelay, this.Connection, this.Connection.AllowPasswordVariable);
                    UIService.Sleep(this.Connection.Terminal.AfterConnectMacroDelay);
                }
            }

            // The command line is sent after either branch above, always followed by Enter.
            if (!string.IsNullOrEmpty(this.Connection.CommandLine))
            {
                SendKeyService.Send(this.Connection.CommandLine + "{ENTER}", 200, 200, this.Connection, this.Connection.AllowPasswordVariable);
            }

            // From here on, Disconnect no longer needs to detach the handlers itself.
            this.connecting = false;
        }

        private void SshTerminalDisconnected(object sender, EventArgs args)
        {
            // Marshalled to the UI thread because it shows dialogs and may close or reconnect the
            // view.
            UIService.Invoke(() =>
            {
                if (!this.reconnecting)
                {
                    this.UnregisterCallbacks();
                }

                this.connecting = false;

                // Any code other than Success and -25 shows an error dialog with the code's name
                // and its number.
                if (this.terminal.DisconnectionReason != CompletionCode.Success &&
                    (int)this.terminal.DisconnectionReason != -25)
                {
                    UIService.ShowErrorMessage(UIResources.lblDisconnected, string.Format("Error: {0}\nCode: {1}", this.terminal.DisconnectionReason, (int)this.terminal.DisconnectionReason), false);
                }

                // A pending reconnect takes priority. Otherwise the tab closes only when one of
                // the two close settings is on and the user did not call Disconnect.
                if (this.reconnecting)
                {
                    this.Connect();
                }
                else if (this.Connection.Terminal.CloseOnDisconnect || OptionManager.Options.AutoCloseTabOnDisconnect)
                {
                    if (!this.disconnecting)
                    {
                        this.LateClose();
                    }
                }
                // Cleared on every path, so each Reconnect call leads to at most one automatic
                // Connect.
                this.reconnecting = false;
            });
        }

        private void SshTerminalLog(object sender, LogType type, string message)
        {
            if (this.Connection?.Terminal == null)
            {
                return;
            }

            // An error (the session refused or its sign-in failed) also goes to the local log.
            if (type == LogType.Error)
            {
                LogManager.LogError(message);
            }

            // Messages are written to the file only when logging was enabled in Setup.
            if (this.loggingEnabled)
            {
                this.SendLogToPath(this.logFile, message, type);
            }
        }

        private SecretString SshTerminalNeedPassword(object sender)
        {
            // Shows the password dialog on the UI thread and blocks the terminal's thread until it
            // closes. An empty or cancelled entry returns null.
            return ThreadManager.InvokeAndReturn(() =>
            {
                var password = UIService.ShowLoginPassword();

                return !string.IsNullOrEmpty(password) ? password.ToSecretString() : null;
            }, false);
        }

        private void SshTerminalInteractive(object sender, SshInteractive interactive)
        {
            ThreadManager.Invoke(() =>
            {
                // Each prompt gets its own dialog. Cancel or a blank answer sets that prompt's
                // response to null, and the return leaves only that prompt's lambda, so later
                // prompts are still asked.
                interactive.Prompts.ForEach(prompt =>
                {
                    var passwordView = new Client.Views.Login.LoginPasswordView(UIResources.gbSshInteractiveAuthentication, ImageResources.RibbonTwoFactorLarge, prompt.Text);

                    try
                    {
                        if (passwordView.Run() == (int)ResponseType.Cancel ||
                            string.IsNullOrWhiteSpace(passwordView.Password))
                        {
                            prompt.Response = null;
                            return;
                        }

                        prompt.Response = passwordView.Password;
                    }
                    finally
                    {
                        // The dialog is destroyed in every case, including cancel and exceptions.
                        passwordView.Destroy();
                    }
                });
            }, false);
        }

        private SshServerAuthenticationResponse SshTerminalServerMismatch(object sender,
            SshServerAuthenticationCode code, string fingerprint)
        {
            if (this.AlwaysAcceptFingerprint)
            {
                return SshServerAuthenticationResponse.Accept;
            }

            var message = UIResources.lblItIsPossibleThatTheHostKeyHasBeenChanged + " " +
                          UIResources.lblTheFingerprintSentByTheRemoteHostIs + " " + fingerprint;

            // Runs on the UI thread; the terminal's thread waits for the chosen response.
            return ThreadManager.InvokeAndReturn(() =>
            {
                // Yes accepts once, No accepts and remembers the server, anything else cancels.
                var result = UIService.ShowYesNoCancelMessage(null, message, UIResources.butResume,
                    UIResources.butResumeAndRememberServer, UIResources.butCancel);

                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    return SshServerAuthenticationResponse.Once;
                }

                if (result == System.Windows.Forms.DialogResult.No)
                {
                    return SshServerAuthenticationResponse.Persistent;
                }

                return SshServerAuthenticationResponse.Cancel;
            }, false);
        }

        /// <summary>
        /// Returning true lets the multi-line paste go ahead. When warnings are switched off it
        /// returns true at once; otherwise any dialog answer but Yes blocks the paste.
        /// </summary>
        private bool Terminal_OnMultilineWarning(object sender, string text)
        {
            if (OptionManager.Options.Terminal.WarnOnMultilinePaste == DefaultBoolean.No)
            {
                return true;
            }

            var window = new Client.Windows.TerminalMultilinePasteWarningWindow(text);

            try
            {
                if (window.Run() != (int)ResponseType.Yes)
                {
                    return false;
                }

                if (window.DisableThisWarning)
                {
                    // Ticking the box turns the warning off for every terminal through the global
                    // options.
                    OptionManager.Options.Terminal.WarnOnMultilinePaste = DefaultBoolean.No;
                }

                return true;
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// Removes all seven handlers added in Setup. It is called from Disconnect while a connect
        /// is pending and from the Disconnected handler when no reconnect is pending.
        /// </summary>
        private void UnregisterCallbacks()
        {
            this.terminal.Connected -= this.SshTerminalConnected;
            this.terminal.Disconnected -= this.SshTerminalDisconnected;
            this.terminal.SshServerAuthentication -= this.SshTerminalServerMismatch;
            this.terminal.Log -= this.SshTerminalLog;
            this.terminal.NeedPassword -= this.SshTerminalNeedPassword;
            this.terminal.TerminalControl.MultilineWarning -= this.Terminal_OnMultilineWarning;
            this.terminal.SshInteractive -= this.SshTerminalInteractive;
        }
    }
}
