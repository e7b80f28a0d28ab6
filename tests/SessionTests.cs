using System;
using System.IO;
using System.Linq;
using System.Threading;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Sessions opened through the program's connectors against the servers that .ci/run starts on
    /// loopback (sshd, vsftpd, a plain HTTP server); their addresses, user and password come from
    /// the environment. The program's services start as the client starts them, without a window.
    /// </summary>
    [Collection("Gtk")]
    public class SessionTests
    {
        private static readonly object initLock = new object();
        private static bool initialized;

        private static string Env(string name) => Environment.GetEnvironmentVariable(name);

        private static void Start()
        {
            lock (initLock)
            {
                if (!initialized)
                {
                    Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "session-tests-" + Guid.NewGuid().ToString("N"))).FullName);
                    Gtk.Application.Init();
                    Daldevel.RemoteDesktopManager.Services.Application.Initialise();
                    Daldevel.RemoteDesktopManager.ServiceInitializer.Initialize();
                    Daldevel.RemoteDesktopManager.Services.Application.PushClient(new Client.LinuxClient());
                    Daldevel.RemoteDesktopManager.Kernel.Kernel.ApplicationService.InitializePhaseOne(new string[0]);
                    initialized = true;
                }
            }
        }

        private static Connection SshEntry(string password)
        {
            var entry = new Connection { ConnectionType = ConnectionType.SSHShell, Name = "ssh", OpenEmbedded = true };
            entry.Terminal.Host = Env("TEST_SSH_HOST");
            entry.Terminal.HostPort = int.Parse(Env("TEST_SSH_PORT"));
            entry.Terminal.Username = Env("TEST_SESSION_USER");
            entry.Terminal.Password = password;
            return entry;
        }

        /// <summary>
        /// The view that the SSH connector opens in a tab, set up for the entry as the tab sets it up.
        /// </summary>
        private static EmbeddedSshTerminalView View(Connection entry)
        {
            var view = new EmbeddedSshTerminalView(new EmbeddedConnectionResult(entry.ConnectionType, entry, OpenConnectionMode.Default));
            view.Setup(entry, OpenConnectionMode.Default);
            return view;
        }

        /// <summary>
        /// Runs a session call off the main loop, as the tab's background connect does, while the
        /// loop runs the view's handlers.
        /// </summary>
        private static bool Run(Func<bool> call)
        {
            var task = System.Threading.Tasks.Task.Run(call);
            Assert.True(Wait(() => task.IsCompleted));
            return task.Result;
        }

        private static bool Wait(Func<bool> done)
        {
            for (var i = 0; i < 100 && !done(); i++)
            {
                while (Gtk.Application.EventsPending())
                {
                    Gtk.Application.RunIteration();
                }

                Thread.Sleep(100);
            }

            return done();
        }

        [Fact]
        public void SshShellRunsACommandOnTheLocalServer()
        {
            Start();
            var entry = SshEntry(Env("TEST_SESSION_PASSWORD"));
            var connector = ConnectionTypeManager.FindConnector(entry.ConnectionType, entry.ConnectionSubType).CreateConnector(entry, OpenConnectionMode.Default);
            Assert.IsType<EmbeddedSshTerminalConnector>(connector);

            var terminal = View(entry).Terminal;
            Assert.True(Run(terminal.Connect));
            terminal.Send("echo hel''lo\n");
            Assert.True(Wait(() => terminal.TerminalControl.Buffer.Text.Contains("hello")), terminal.TerminalControl.Buffer.Text);
            Run(() => { terminal.Disconnect(); return true; });
        }

        [Fact]
        public void SshShellWithAWrongPasswordFailsWithAnError()
        {
            Start();
            var terminal = View(SshEntry("wrong")).Terminal;
            Assert.False(Run(terminal.Connect));
            Assert.Equal(CompletionCode.Error, terminal.DisconnectionReason);
        }
    }
}
