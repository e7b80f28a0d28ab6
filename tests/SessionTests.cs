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
                    Daldevel.RemoteDesktopManager.Kernel.Kernel.ApplicationService.InitializePhaseTwo(new string[0]);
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

        /// <summary>
        /// The FTP entry opens in the FTP view, whose client (set up as the view sets it up) lists,
        /// uploads and downloads on the local vsftpd.
        /// </summary>
        [Fact]
        public void FtpListsUploadsAndDownloadsOnTheLocalServer()
        {
            Start();
            var entry = new Connection { ConnectionType = ConnectionType.NativeFtp, Name = "ftp", OpenEmbedded = true };
            Assert.IsType<EmbeddedNativeFtpConnector>(ConnectionTypeManager.FindConnector(entry.ConnectionType, entry.ConnectionSubType).CreateConnector(entry, OpenConnectionMode.Default));

            var client = new FtpClient { Host = Env("TEST_SSH_HOST"), Port = int.Parse(Env("TEST_FTP_PORT")), User = Env("TEST_SESSION_USER"), Password = SecretStringUtils.FromString(Env("TEST_SESSION_PASSWORD")), IsPassive = true };
            var results = new System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FtpResult>();
            client.Completed += (sender, e) => Array.ForEach(client.CompletedTransfers, r => results[r.Id] = r);
            var connected = false;
            client.Connected += (sender, e) => connected = true;
            Assert.Equal(CompletionCode.Success, client.Connect());
            Assert.True(Wait(() => connected));

            var name = "session-test-" + Guid.NewGuid().ToString("N") + ".txt";
            var path = client.HomeDir.TrimEnd('/') + "/" + name;
            var upload = client.Upload(System.Text.Encoding.UTF8.GetBytes("hello ftp"), path);
            Assert.True(Wait(() => results.ContainsKey(upload)));
            Assert.Equal(CompletionCode.Success, results[upload].Result);

            var list = client.List(client.HomeDir);
            Assert.True(Wait(() => results.ContainsKey(list)));
            Assert.Contains(results[list].List, item => item.Name == name && item.Size == 9);

            var buffer = new byte[9];
            var download = client.Download(path, buffer);
            Assert.True(Wait(() => results.ContainsKey(download)));
            Assert.Equal("hello ftp", System.Text.Encoding.UTF8.GetString(buffer));
            client.Delete(new[] { path });
            client.Disconnect();
        }

        private static Connection Document(DocumentConnectionType type, string fileName, string data)
        {
            var entry = new Connection { ConnectionType = ConnectionType.Document, Name = fileName, OpenEmbedded = true };
            entry.Document.DocumentType = type;
            entry.Document.Filename = fileName;
            entry.Document.DocumentDataMode = DocumentDataMode.EmbeddedDataInConnection;
            entry.Document.Data = System.Text.Encoding.UTF8.GetBytes(data);
            return entry;
        }

        /// <summary>
        /// A text document opens in the text view, which shows the entry's text.
        /// </summary>
        [Fact]
        public void TextDocumentShowsItsTextInTheTextView()
        {
            Start();
            var entry = Document(DocumentConnectionType.TextPlain, "notes.txt", "first line\nsecond line");
            Assert.IsType<EmbeddedTextDocumentConnector>(ConnectionTypeManager.FindConnector(entry.ConnectionType, entry.ConnectionSubType).CreateConnector(entry, OpenConnectionMode.Default));
            var view = new EmbeddedTextView(new EmbeddedConnectionResult(entry.ConnectionType, entry, OpenConnectionMode.Default), Daldevel.RemoteDesktopManager.Kernel.Kernel.DocumentTypeService.ExportDocumentToString(entry));
            var text = ((Gtk.TextView)((Gtk.ScrolledWindow)view.Child).Child).Buffer.Text;
            Assert.Equal("first line" + Environment.NewLine + "second line", text);
        }

        /// <summary>
        /// An HTML or image document is written to a file that the desktop's application opens.
        /// </summary>
        [Fact]
        public void HtmlDocumentIsWrittenForTheDesktopApplication()
        {
            Start();
            var entry = Document(DocumentConnectionType.Html, "page.html", "<h1>hello</h1>");
            Assert.IsType<DocumentConnector>(ConnectionTypeManager.FindConnector(entry.ConnectionType, entry.ConnectionSubType).CreateConnector(entry, OpenConnectionMode.Default));
            var start = DocumentConnector.PrepareProcessStartInfo(entry, out var fileName);
            Assert.Equal("xdg-open", start.FileName);
            Assert.Equal("<h1>hello</h1>", File.ReadAllText(fileName));
        }
    }
}
