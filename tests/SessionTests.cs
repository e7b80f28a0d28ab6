using System;
using System.IO;
using System.Linq;
using System.Reflection;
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
    /// the environment.
    /// </summary>
    [Collection("Gtk")]
    public class SessionTests
    {
        private static string Env(string name) => Environment.GetEnvironmentVariable(name);

        private static Connection SshEntry(string password)
        {
            var entry = new Connection { ConnectionType = ConnectionType.SSHShell, Name = "ssh", OpenEmbedded = true };
            entry.Terminal.Host = Env("TEST_SSH_HOST");
            entry.Terminal.HostPort = int.Parse(Env("TEST_SSH_PORT"));
            entry.Terminal.Username = Env("TEST_SESSION_USER");
            entry.Terminal.Password = password;
            entry.Terminal.AlwaysAcceptFingerprint = true;
            return entry;
        }

        /// <summary>
        /// Opens the entry as the main window's open does, and gives the view of its tab.
        /// </summary>
        private static (ConnectionResult Result, T View) Open<T>(Connection entry) => TestProgram.Invoke(() =>
        {
            var result = ConnectionManager.OpenConnection(entry, OpenConnectionMode.Default);
            return (result, (T)((Client.Interfaces.IFormConnectionContainer)((EmbeddedConnectionResult)result).EmbeddedContainer).EmbeddedView);
        });

        private static bool Wait(Func<bool> done)
        {
            for (var i = 0; i < 300 && !done(); i++)
            {
                Thread.Sleep(100);
            }

            return done();
        }

        /// <summary>
        /// The text of the error message that the program shows, once it shows; the message is
        /// then closed as its OK button does.
        /// </summary>
        private static string ErrorShown()
        {
            Gtk.MessageDialog dialog = null;
            Wait(() => (dialog = TestProgram.Invoke(() => Gtk.Window.ListToplevels().OfType<Gtk.MessageDialog>().FirstOrDefault(d => d.Visible))) != null);
            return dialog == null ? null : TestProgram.Invoke(() =>
            {
                var text = dialog.Text;
                dialog.Respond(Gtk.ResponseType.Ok);
                return text;
            });
        }

        /// <summary>
        /// The question that an SSH session asks about the server's key, once it shows.
        /// </summary>
        private static Client.Windows.YesNoCancelMessageDialog HostKeyQuestion()
        {
            Client.Windows.YesNoCancelMessageDialog question = null;
            Wait(() => (question = TestProgram.Invoke(() => Gtk.Window.ListToplevels().OfType<Client.Windows.YesNoCancelMessageDialog>().FirstOrDefault(d => d.Visible))) != null);
            return question;
        }

        [Fact]
        public void SshShellRunsACommandOnTheLocalServer()
        {
            var (result, view) = Open<EmbeddedSshTerminalView>(SshEntry(Env("TEST_SESSION_PASSWORD")));
            Assert.True(Wait(() => TestProgram.Invoke(() => view.Terminal.TerminalControl.Buffer.Text).Contains("$")));
            view.Terminal.Send("echo hel''lo\n");
            Assert.True(Wait(() => TestProgram.Invoke(() => view.Terminal.TerminalControl.Buffer.Text).Contains("hello")));
            TestProgram.Invoke(result.Close);
        }

        /// <summary>
        /// Without the entry's "always accept fingerprint", the server's key (unknown here) is put
        /// to the user; Cancel refuses it and the session does not open.
        /// </summary>
        [Fact]
        public void SshShellAsksForAnUnknownHostKeyAndCancelRefusesIt()
        {
            var entry = SshEntry(Env("TEST_SESSION_PASSWORD"));
            entry.Terminal.AlwaysAcceptFingerprint = false;
            var (_, view) = Open<EmbeddedSshTerminalView>(entry);
            var question = HostKeyQuestion();
            Assert.NotNull(question);
            TestProgram.Invoke(() => question.Respond(Gtk.ResponseType.Cancel));
            Assert.NotNull(ErrorShown());
            Assert.Equal(CompletionCode.ConnectionFailed, view.Terminal.DisconnectionReason);
        }

        [Fact]
        public void SshShellTypesItsPostLoginCommandsAndCommandLine()
        {
            var entry = SshEntry(Env("TEST_SESSION_PASSWORD"));
            entry.Terminal.AfterConnectMacros = new[] { "echo one-$((40+2))" };
            entry.Terminal.AfterConnectMacroEnterAfterCommand = true;
            entry.CommandLine = "echo two-$((40+3))";
            var (result, view) = Open<EmbeddedSshTerminalView>(entry);
            Assert.True(Wait(() => TestProgram.Invoke(() => view.Terminal.TerminalControl.Buffer.Text).Contains("two-43")));
            Assert.Contains("one-42", TestProgram.Invoke(() => view.Terminal.TerminalControl.Buffer.Text));
            TestProgram.Invoke(result.Close);
        }

        /// <summary>
        /// A double click in the vault tree opens an entry; on an open entry it reconnects it
        /// (a new session in place of the old one) when the option asks for that.
        /// </summary>
        [Fact]
        public void DoubleClickOnAnOpenEntryReconnectsItWithTheOption()
        {
            var entry = SshEntry(Env("TEST_SESSION_PASSWORD"));
            entry.Name = "reconnect-ssh";
            var tree = TestProgram.Invoke(() =>
            {
                ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);
                UIManager.FrmMain.RefreshView(false);
                var view = (Client.Views.Controls.ConnectionTreeView)UIManager.FrmMain.TreeSource;
                view.Selection.UnselectAll();
                view.Selection.SelectIter(view.FindItem(entry.ID, entry.GroupMain));
                view.OnDoubleClick(view);
                return view;
            });
            var first = TestProgram.Invoke(() => OpenedConnectionManager.Find(entry.ID)?.ConnectionResult);
            Assert.NotNull(first);

            OptionManager.Options.ReconnectOnDoubleClick = true;
            try
            {
                TestProgram.Invoke(() => tree.OnDoubleClick(tree));
                Assert.True(Wait(() => TestProgram.Invoke(() => OpenedConnectionManager.Find(entry.ID)?.ConnectionResult is ConnectionResult second && second != first)));
                Assert.Single(TestProgram.Invoke(() => OpenedConnectionManager.OpenedConnections), opened => opened.ConnectionID == entry.ID);
            }
            finally
            {
                OptionManager.Options.ReconnectOnDoubleClick = false;
                TestProgram.Invoke(() => OpenedConnectionManager.Find(entry.ID)?.ConnectionResult.Close());
            }
        }

        private static int Listed() => TestProgram.Invoke(() =>
        {
            var view = typeof(Client.Windows.MainWindow).GetField("openedSessionsView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UIManager.FrmMain);
            var list = (Gtk.TreeView)view.GetType().GetField("connectionList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
            return list.Model.IterNChildren();
        });

        /// <summary>
        /// A session opened from the vault shows in the opened sessions list while it runs, and
        /// leaves it when it closes.
        /// </summary>
        [Fact]
        public void ClosedSessionLeavesTheOpenedSessionsList()
        {
            var entry = SshEntry(Env("TEST_SESSION_PASSWORD"));
            entry.Name = "opened-ssh";
            Func<int> listed = Listed;
            var result = TestProgram.Invoke(() =>
            {
                ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);
                UIManager.ViewMode = ViewMode.OpenedSessions;
                return ConnectionManager.OpenConnection(entry, OpenConnectionMode.Default);
            });
            try
            {
                Assert.True(Wait(() => listed() == 1));
                TestProgram.Invoke(result.Close);
                Assert.True(Wait(() => listed() == 0));
            }
            finally
            {
                TestProgram.Invoke(() => UIManager.ViewMode = ViewMode.All);
            }
        }

        /// <summary>
        /// With the "Opened session" option on and a session open, quitting asks after the exit
        /// confirmation; No keeps the program and the session.
        /// </summary>
        [Fact]
        public void QuitWithAnOpenSessionAsksWithTheOpenedSessionOption()
        {
            var (result, _) = Open<EmbeddedSshTerminalView>(SshEntry(Env("TEST_SESSION_PASSWORD")));
            Assert.True(Wait(() => TestProgram.Invoke(() => EmbeddedViewManager.HasOpenedConnections)));
            var option = OptionManager.Options.CheckOpenedConnectionOnClose;
            OptionManager.Options.CheckOpenedConnectionOnClose = true;
            string shown = null;
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.MessageDialog>().Where(d => d.Visible))
                {
                    shown = dialog.Text;
                    dialog.Respond(shown == Daldevel.RemoteDesktopManager.Properties.MsgResources.DoYouWantToQuit ? Gtk.ResponseType.Yes : Gtk.ResponseType.No);
                }
                return true;
            });
            try
            {
                Assert.False(TestProgram.Invoke(ActionManager.QuitApplication));
                Assert.Equal(Daldevel.RemoteDesktopManager.Properties.MsgResources.SessionsAreStillOpenDoYouWantToQuit, shown);
                Assert.True(TestProgram.Invoke(() => EmbeddedViewManager.HasOpenedConnections));
            }
            finally
            {
                GLib.Source.Remove(answer);
                OptionManager.Options.CheckOpenedConnectionOnClose = option;
                TestProgram.Invoke(result.Close);
            }
        }

        /// <summary>
        /// A quick-connect SSH session, whose entry no data source holds, is listed in the opened
        /// sessions while they are shown.
        /// </summary>
        [Fact]
        public void QuickConnectSessionIsListedInTheOpenedSessions()
        {
            try
            {
                TestProgram.Invoke(() =>
                {
                    UIManager.ViewMode = ViewMode.OpenedSessions;
                    Assert.True(Daldevel.RemoteDesktopManager.Services.Managers.QuickConnectManager.QuickConnect(new Daldevel.RemoteDesktopManager.Services.Managers.QuickConnectParameter
                    {
                        HostName = Env("TEST_SSH_HOST") + ":" + Env("TEST_SSH_PORT"), UserName = Env("TEST_SESSION_USER"), Password = Daldevel.Utils.StringUtils.ToSecureString(Env("TEST_SESSION_PASSWORD")),
                        QuickConnectType = "SSH", ConnectionMode = OpenConnectionMode.Tab
                    }));
                });
                // The quick-connect entry does not always accept the server's key: it is accepted once.
                var question = HostKeyQuestion();
                TestProgram.Invoke(() => question.Respond(Gtk.ResponseType.Yes));
                Assert.True(Wait(() => Listed() == 1));
            }
            finally
            {
                TestProgram.Invoke(() =>
                {
                    OpenedConnectionManager.OpenedConnections.ToList().ForEach(opened => opened.Close());
                    UIManager.ViewMode = ViewMode.All;
                });
            }
        }

        /// <summary>
        /// Quick connect with no host says that a host is needed and stays open for another try.
        /// </summary>
        [Fact]
        public void QuickConnectWithNoHostSaysSoAndStaysOpen()
        {
            Gtk.Application.Invoke(delegate { ActionManager.ShowQuickConnect(); });
            Client.Windows.QuickConnectWindow window = null;
            Assert.True(Wait(() => (window = TestProgram.Invoke(() => Gtk.Window.ListToplevels().OfType<Client.Windows.QuickConnectWindow>().FirstOrDefault(w => w.Visible))) != null));
            Gtk.Application.Invoke(delegate { ((Gtk.Button)typeof(Client.Windows.QuickConnectWindow).GetField("butOk", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window)).Click(); });
            Assert.Equal(Daldevel.RemoteDesktopManager.Properties.MsgResources.TheHostIsRequired, ErrorShown());
            Assert.True(TestProgram.Invoke(() => window.Visible));
            TestProgram.Invoke(() => window.Respond(Gtk.ResponseType.Cancel));
        }

        /// <summary>
        /// An entry that asks for a port knock knocks on its host before its session opens.
        /// </summary>
        [Fact]
        public void PortKnockReachesTheHostBeforeTheSession()
        {
            var knocked = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            knocked.Start();
            var entry = SshEntry(Env("TEST_SESSION_PASSWORD"));
            entry.Events.BeforeConnectionPortKnocks = new[] { new PortKnock { Port = ((System.Net.IPEndPoint)knocked.LocalEndpoint).Port, ProtocolType = PortKnockProtocolType.TCP } };
            var (result, _) = Open<EmbeddedSshTerminalView>(entry);
            Assert.True(knocked.Pending());
            knocked.Stop();
            TestProgram.Invoke(result.Close);
        }

        [Fact]
        public void SshShellWithAWrongPasswordShowsItsError()
        {
            var (_, view) = Open<EmbeddedSshTerminalView>(SshEntry("wrong"));
            Assert.NotNull(ErrorShown());
            Assert.Equal(CompletionCode.Error, view.Terminal.DisconnectionReason);
            // With the default options the error is in the local log that View log lists.
            var logged = TestProgram.Invoke(() => LocalLogManager.SelectLog(new Daldevel.RemoteDesktopManager.Business.DataSources.Filters.LocalLogFilter()));
            Assert.Contains(logged.Rows.Cast<System.Data.DataRow>(), row => $"{row["Message"]}".Contains("Permission denied"));
        }

        /// <summary>
        /// The session's own message (an entry with no user name) shows in the terminal as its
        /// output, without the warning that a paste of several lines asks.
        /// </summary>
        [Fact]
        public void SshShellShowsItsOwnMessageAsOutput()
        {
            var entry = SshEntry(Env("TEST_SESSION_PASSWORD"));
            entry.Terminal.Username = null;
            var shown = System.Threading.Tasks.Task.Run(ErrorShown);
            var (_, view) = Open<EmbeddedSshTerminalView>(entry);
            Assert.NotNull(shown.Result);
            Assert.True(Wait(() => TestProgram.Invoke(() => view.Terminal.TerminalControl.Buffer.Text).Contains("username")));
        }

        /// <summary>
        /// The FTP entry opens in the FTP view, whose client (set up as the view sets it up) lists,
        /// uploads and downloads on the local vsftpd.
        /// </summary>
        [Fact]
        public void FtpListsUploadsAndDownloadsOnTheLocalServer()
        {
            var entry = new Connection { ConnectionType = ConnectionType.NativeFtp, Name = "ftp", OpenEmbedded = true };
            Assert.IsType<EmbeddedNativeFtpConnector>(ConnectionTypeManager.FindConnector(entry.ConnectionType, entry.ConnectionSubType).CreateConnector(entry, OpenConnectionMode.Default));

            var client = new FtpClient { Host = Env("TEST_SSH_HOST"), Port = int.Parse(Env("TEST_FTP_PORT")), User = Env("TEST_SESSION_USER"), Password = SecretStringUtils.FromString(Env("TEST_SESSION_PASSWORD")), IsPassive = true };
            var results = new System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FtpResult>();
            client.Completed += (sender, e) => Array.ForEach(client.CompletedTransfers, r => results[r.Id] = r);
            var connected = false;
            client.Connected += (sender, e) => connected = true;
            var log = "";
            client.Log += (sender, type, message) => log += message;
            Assert.Equal(CompletionCode.Success, client.Connect());
            Assert.True(Wait(() => connected), log + client.DisconnectionReason);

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

        /// <summary>
        /// A private member of the view or of the view it derives from.
        /// </summary>
        private static System.Reflection.MemberInfo Member(object owner, string name)
        {
            for (var type = owner.GetType(); ; type = type.BaseType)
            {
                var member = type.GetMember(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly).FirstOrDefault();
                if (member != null)
                {
                    return member;
                }
            }
        }

        private static T Get<T>(object owner, string name) => (T)(Member(owner, name) is System.Reflection.PropertyInfo property ? property.GetValue(owner) : ((System.Reflection.FieldInfo)Member(owner, name)).GetValue(owner));

        /// <summary>
        /// An embedded FTP entry on the loopback FTP server with the session user and this password.
        /// </summary>
        private static Connection FtpEntry(string password)
        {
            var entry = new Connection { ConnectionType = ConnectionType.NativeFtp, Name = "ftp", OpenEmbedded = true };
            entry.Ftp.Host = Env("TEST_SSH_HOST");
            entry.Ftp.Port = int.Parse(Env("TEST_FTP_PORT"));
            entry.Ftp.UserName = Env("TEST_SESSION_USER");
            entry.Ftp.Password = password;
            return entry;
        }

        /// <summary>
        /// The FTP view lists the entry's local folder; a file dragged from that list onto the
        /// remote list is uploaded to the local vsftpd and shows in the remote list.
        /// </summary>
        [Fact]
        public void FtpViewUploadsAFileDraggedFromItsLocalFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ftp-upload-" + Guid.NewGuid().ToString("N"));
            var name = Path.GetFileName(folder) + ".txt";
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), "dragged");
            var entry = FtpEntry(Env("TEST_SESSION_PASSWORD"));
            entry.Ftp.PassiveMode = true;
            entry.Ftp.LocalPath = folder;
            entry.Ftp.ShowLocalFiles = true;
            var (result, view) = Open<EmbeddedNativeFtpView>(entry);
            Assert.True(Wait(() => TestProgram.Invoke(() => Get<bool>(view, "IsConnected"))));

            TestProgram.Invoke(() =>
            {
                var local = Get<Gtk.TreeView>(view, "tvLocalFiles");
                local.ExpandAll();
                local.Selection.SelectPath(new Gtk.TreePath("0:0"));
                ((System.Reflection.MethodInfo)Member(view, "OnDragBegin")).Invoke(view, new object[] { local, null });
                ((System.Reflection.MethodInfo)Member(view, "OnDragDataReceived")).Invoke(view, new object[] { Get<Gtk.TreeView>(view, "tvExternFiles"), null });
            });
            var remote = TestProgram.Invoke(() => Get<Gtk.TreeStore>(view, "storeExternFiles"));
            Assert.True(Wait(() => TestProgram.Invoke(() =>
            {
                var found = false;
                remote.Foreach((model, path, iter) => found |= (string)model.GetValue(iter, 1) == name);
                return found;
            })));
            var client = TestProgram.Invoke(() => Get<FtpClient>(view, "client"));
            client.Delete(new[] { client.HomeDir.TrimEnd('/') + "/" + name });
            Assert.True(Wait(() => Get<System.Collections.ICollection>(client, "pending").Count == 0));
            TestProgram.Invoke(result.Close);
        }

        /// <summary>
        /// A file opened for editing from the FTP view is uploaded again when it is saved after
        /// the program that opened it, one that hands it on and exits at once, has ended.
        /// </summary>
        [Fact]
        public void FtpViewUploadsAnEditSavedAfterItsLauncherExits()
        {
            var launcher = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(launcher);
            File.WriteAllText(Path.Combine(launcher, "xdg-open"), "#!/bin/sh\ntouch \"$0.ran\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(launcher, "xdg-open")).WaitForExit();
            var path = Env("PATH");
            Environment.SetEnvironmentVariable("PATH", launcher + ":" + path);
            var entry = FtpEntry(Env("TEST_SESSION_PASSWORD"));
            entry.Ftp.PassiveMode = true;
            var (result, view) = Open<EmbeddedNativeFtpView>(entry);
            try
            {
                Assert.True(Wait(() => TestProgram.Invoke(() => Get<bool>(view, "IsConnected"))));
                var name = "edit-" + Guid.NewGuid().ToString("N") + ".txt";
                var client = TestProgram.Invoke(() => Get<FtpClient>(view, "client"));
                var remote = client.HomeDir.TrimEnd('/') + "/" + name;
                var web = new System.Net.WebClient { Credentials = new System.Net.NetworkCredential(Env("TEST_SESSION_USER"), Env("TEST_SESSION_PASSWORD")) };
                var url = "ftp://" + Env("TEST_SSH_HOST") + ":" + Env("TEST_FTP_PORT") + "/" + name;
                web.UploadString(url, "before");
                var item = Activator.CreateInstance(typeof(EmbeddedFileExplorerGenericView).GetNestedType("ItemData", BindingFlags.NonPublic));
                item.GetType().GetProperty("FullPath").SetValue(item, remote);
                item.GetType().GetProperty("Name").SetValue(item, name);

                TestProgram.Invoke(() => ((MethodInfo)Member(view, "OpenItem")).Invoke(view, new object[] { item, true }));
                Assert.True(Wait(() => File.Exists(Path.Combine(launcher, "xdg-open.ran"))));
                Thread.Sleep(1000);
                File.WriteAllText(Path.Combine(FileManager.TempDirectory, name), "saved in the editor");
                Client.Windows.FileExistsWindow question = null;
                Assert.True(Wait(() => (question = TestProgram.Invoke(() => Gtk.Window.ListToplevels().OfType<Client.Windows.FileExistsWindow>().FirstOrDefault(w => w.Visible))) != null));
                TestProgram.Invoke(() => Get<Gtk.Button>(question, "butOk").Click());

                Assert.True(Wait(() => web.DownloadString(url) == "saved in the editor"));
                client.Delete(new[] { remote });
                Assert.True(Wait(() => Get<System.Collections.ICollection>(client, "pending").Count == 0));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(launcher, true);
                TestProgram.Invoke(result.Close);
            }
        }

        /// <summary>
        /// A transfer's row in the FTP view's transfer list keeps its file name, direction and
        /// progress texts beside its origin and destination.
        /// </summary>
        [Fact]
        public void FtpViewTransferRowKeepsItsTexts()
        {
            var entry = FtpEntry(Env("TEST_SESSION_PASSWORD"));
            entry.Ftp.PassiveMode = true;
            var (result, view) = Open<EmbeddedNativeFtpView>(entry);

            var row = TestProgram.Invoke(() =>
            {
                ((MethodInfo)Member(view, "AddProgress")).Invoke(view, new object[] { new object(), "a.txt", "/tmp/a.txt", "/home/a.txt", 10UL, false });
                var store = Get<Gtk.ListStore>(view, "storeTransfers");
                store.GetIterFirst(out var iter);
                return Enumerable.Range(0, 7).Select(column => store.GetValue(iter, column) as string).ToArray();
            });

            Assert.Equal("a.txt", row[0]);
            Assert.Equal(Daldevel.RemoteDesktopManager.Properties.UIResources.lblUpload, row[1]);
            Assert.Equal("/tmp/a.txt", row[2]);
            Assert.DoesNotContain(null, row);
            TestProgram.Invoke(result.Close);
        }

        [Fact]
        public void FtpViewWithAWrongPasswordShowsItsError()
        {
            var entry = FtpEntry("wrong");
            var (result, _) = Open<EmbeddedNativeFtpView>(entry);
            Assert.NotNull(ErrorShown());
            TestProgram.Invoke(result.Close);
        }

        /// <summary>
        /// The FTP view fits the screen (its panes scroll), its Refresh lists a file added on the
        /// server since it opened, and each row carries its icon.
        /// </summary>
        [Fact]
        public void FtpViewRefreshListsAFileAddedOnTheServerWithItsIcon()
        {
            var entry = FtpEntry(Env("TEST_SESSION_PASSWORD"));
            entry.Ftp.PassiveMode = true;
            var (result, view) = Open<EmbeddedNativeFtpView>(entry);
            var store = TestProgram.Invoke(() => Get<Gtk.TreeStore>(view, "storeExternFiles"));
            Func<string, Gdk.Pixbuf> icon = name => TestProgram.Invoke(() =>
            {
                Gdk.Pixbuf found = null;
                store.Foreach((model, path, iter) => (found = (string)model.GetValue(iter, 1) == name ? model.GetValue(iter, 0) as Gdk.Pixbuf : null) != null);
                return found;
            });
            Assert.True(Wait(() => icon("..") != null));
            var file = Path.Combine(TestProgram.Invoke(() => Get<FtpClient>(view, "client")).HomeDir, "refresh-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "added");
            try
            {
                TestProgram.Invoke(() => Get<Gtk.Button>(view, "butRefresh").Click());
                Assert.True(Wait(() => icon(Path.GetFileName(file)) != null));
                var pixels = new byte[icon(Path.GetFileName(file)).Rowstride * 16];
                System.Runtime.InteropServices.Marshal.Copy(icon(Path.GetFileName(file)).Pixels, pixels, 0, pixels.Length);
                Assert.Contains(pixels, b => b != 0);
                Assert.InRange(TestProgram.Invoke(() => { view.GetPreferredHeight(out var min, out _); return min; }), 0, 400);
            }
            finally
            {
                File.Delete(file);
                TestProgram.Invoke(result.Close);
            }
        }

        /// <summary>
        /// A folder renamed from the FTP view's menu shows under its new name in the remote list
        /// and in the tree at once, without a Refresh.
        /// </summary>
        [Fact]
        public void FtpViewShowsARenamedFolderUnderItsNewName()
        {
            var (result, view) = Open<EmbeddedNativeFtpView>(FtpEntry(Env("TEST_SESSION_PASSWORD")));
            Assert.True(Wait(() => TestProgram.Invoke(() => Get<bool>(view, "IsConnected"))));
            var folder = Path.Combine(TestProgram.Invoke(() => Get<FtpClient>(view, "client")).HomeDir, "rename-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Func<string, string, object> row = (store, name) => TestProgram.Invoke(() =>
            {
                object found = null;
                Get<Gtk.TreeStore>(view, store).Foreach((model, path, iter) => (found = (string)model.GetValue(iter, 1) == name ? model.GetValue(iter, store == "storeExternFiles" ? 6 : 2) : null) != null);
                return found;
            });
            try
            {
                TestProgram.Invoke(() => Get<Gtk.Button>(view, "butRefresh").Click());
                Assert.True(Wait(() => row("storeExternFiles", Path.GetFileName(folder)) != null));
                var item = row("storeExternFiles", Path.GetFileName(folder));
                var items = Array.CreateInstance(item.GetType(), 1);
                items.SetValue(item, 0);
                TestProgram.Invoke(() =>
                {
                    var timer = GLib.Timeout.Add(100, () =>
                    {
                        var prompt = Gtk.Window.ListToplevels().OfType<Client.Windows.NewNameWindow>().FirstOrDefault(w => w.Visible);
                        if (prompt != null)
                        {
                            Get<Gtk.Entry>(prompt, "txtName").Text = Path.GetFileName(folder) + "-new";
                            prompt.Respond(Gtk.ResponseType.Ok);
                        }

                        return true;
                    });
                    ((MethodInfo)Member(view, "OnMnuRenameClicked")).Invoke(view, new object[] { items });
                    GLib.Source.Remove(timer);
                });
                Assert.True(Wait(() => row("storeExternFiles", Path.GetFileName(folder) + "-new") != null && row("storeExternFolders", Path.GetFileName(folder) + "-new") != null));
                Assert.Null(row("storeExternFiles", Path.GetFileName(folder)));
            }
            finally
            {
                Directory.Delete(Directory.Exists(folder) ? folder : folder + "-new");
                TestProgram.Invoke(result.Close);
            }
        }

        /// <summary>
        /// The FTP view's Pause, Resume, Open file location and Cancel are on the transfer list's
        /// menu, not on the remote list's, where Cancel with no transfer threw.
        /// </summary>
        [Fact]
        public void FtpViewTransferItemsAreOnTheTransferListMenu()
        {
            var (result, view) = Open<EmbeddedNativeFtpView>(FtpEntry(Env("TEST_SESSION_PASSWORD")));
            TestProgram.Invoke(() =>
            {
                var items = new[] { "mnuPause", "mnuResume", "mnuOpenFileLocation", "mnuCancel" }.Select(name => Get<Gtk.MenuItem>(view, name));
                Assert.Empty(Get<Gtk.Menu>(view, "mExtern").Children.Intersect(items));
                Assert.Equal(items, Get<Gtk.Menu>(view, "mTransfers").Children);
            });
            TestProgram.Invoke(result.Close);
        }

        /// <summary>
        /// The FTP view's Local create folder button asks for the new folder's name once.
        /// </summary>
        [Fact]
        public void FtpViewLocalCreateFolderAsksOnce()
        {
            var entry = FtpEntry(Env("TEST_SESSION_PASSWORD"));
            entry.Ftp.LocalPath = Path.GetTempPath();
            entry.Ftp.ShowLocalFiles = true;
            var (result, view) = Open<EmbeddedNativeFtpView>(entry);
            Assert.True(Wait(() => TestProgram.Invoke(() => Get<bool>(view, "IsConnected"))));
            var prompts = new System.Collections.Generic.List<Gtk.Window>();
            TestProgram.Invoke(() =>
            {
                Get<Gtk.TreeView>(view, "tvLocalFiles").Selection.SelectPath(new Gtk.TreePath("0"));
                var timer = GLib.Timeout.Add(100, () =>
                {
                    var prompt = Gtk.Window.ListToplevels().OfType<Client.Windows.NewNameWindow>().FirstOrDefault(w => w.Visible && !prompts.Contains(w));
                    prompts.Add(prompt);
                    prompt?.Respond(Gtk.ResponseType.Cancel);
                    return true;
                });
                LayoutTests.Descendants(view).OfType<Gtk.Button>().Single(b => b.Label == "Local create folder").Click();
                GLib.Source.Remove(timer);
            });
            Assert.Single(prompts.Where(p => p != null));
            TestProgram.Invoke(result.Close);
        }

        /// <summary>
        /// The FTP view's Local delete button deletes the file selected among the local tiles, not
        /// the folder selected in the tree above them nor the item last right-clicked (none here);
        /// a tile opens on a double click only.
        /// </summary>
        [Fact]
        public void FtpViewLocalDeleteDeletesTheSelectedFile()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ftp-delete-" + Guid.NewGuid().ToString("N"));
            var file = Path.Combine(folder, "selected.txt");
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, "selected");
            File.WriteAllText(Path.Combine(folder, "other.txt"), "other");
            var entry = FtpEntry(Env("TEST_SESSION_PASSWORD"));
            entry.Ftp.LocalPath = folder;
            entry.Ftp.ShowLocalFiles = true;
            var (result, view) = Open<EmbeddedNativeFtpView>(entry);
            Assert.True(Wait(() => TestProgram.Invoke(() => Get<bool>(view, "IsConnected"))));
            TestProgram.Invoke(() =>
            {
                var local = Get<Gtk.TreeView>(view, "tvLocalFiles");
                local.ExpandAll();
                local.Selection.SelectPath(new Gtk.TreePath("0"));
                var tiles = Get<Gtk.FlowBox>(view, "fbFiles");
                Assert.False(tiles.ActivateOnSingleClick);
                tiles.SelectChild(tiles.Children.OfType<Client.Views.Controls.FileEntry>().Single(t => t.File is FileInfo f && f.FullName == file));
                var timer = GLib.Timeout.Add(100, () =>
                {
                    Gtk.Window.ListToplevels().OfType<Gtk.MessageDialog>().FirstOrDefault(w => w.Visible)?.Respond(Gtk.ResponseType.Yes);
                    return true;
                });
                LayoutTests.Descendants(view).OfType<Gtk.Button>().Single(b => b.Label == "Local delete").Click();
                GLib.Source.Remove(timer);
            });
            Assert.Equal(new[] { "other.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            TestProgram.Invoke(result.Close);
        }

        /// <summary>
        /// A web entry opens in the embedded web view, which shows the page of the local HTTP
        /// server (the listing of the tests' folder, which it serves).
        /// </summary>
        [Fact]
        public void WebEntryShowsTheLocalServersPage()
        {
            var entry = new Connection { ConnectionType = ConnectionType.WebBrowser, Name = "web", OpenEmbedded = true, WebBrowserUrl = "http://" + Env("TEST_SSH_HOST") + ":" + Env("TEST_HTTP_PORT") + "/" };
            Assert.Equal(Env("TEST_SSH_HOST"), TestProgram.Invoke(() => entry.Host));
            var (result, view) = Open<EmbeddedWebBrowserView>(entry);
            var webView = TestProgram.Invoke(() => ((Gtk.Box)view.Child).Children.OfType<Client.Controls.WebView>().Single());
            Assert.True(Shows(webView, "document.body.innerText", "SessionTests.cs"));
            TestProgram.Invoke(result.Close);
        }

        /// <summary>
        /// A web entry with HTTP basic authentication opens the local HTTP server's page at the
        /// entry's port and path, its credentials put into the address.
        /// </summary>
        [Fact]
        public void WebEntryWithBasicAuthenticationShowsTheLocalServersPage()
        {
            var entry = new Connection { ConnectionType = ConnectionType.WebBrowser, Name = "web", OpenEmbedded = true, WebBrowserUrl = "http://" + Env("TEST_SSH_HOST") + ":" + Env("TEST_HTTP_PORT") + "/" };
            entry.Web.AuthenticationMode = WebBrowserAuthenticationMode.HTTPBasicAuthentication;
            entry.Web.UserName = "web-user";
            entry.Web.Password = "web-password";
            var (result, view) = Open<EmbeddedWebBrowserView>(entry);
            var webView = TestProgram.Invoke(() => ((Gtk.Box)view.Child).Children.OfType<Client.Controls.WebView>().Single());
            Assert.True(Shows(webView, "document.body.innerText", "SessionTests.cs"));
            TestProgram.Invoke(result.Close);
        }

        /// <summary>
        /// Find in a web entry shows its find window with Find off until a search is typed, a search there enables Find next, and the window shows again once it is closed.
        /// </summary>
        [Fact]
        public void WebEntryFindOpensAgainAfterItIsClosed()
        {
            var entry = new Connection { ConnectionType = ConnectionType.WebBrowser, Name = "web", OpenEmbedded = true, WebBrowserUrl = "http://" + Env("TEST_SSH_HOST") + ":" + Env("TEST_HTTP_PORT") + "/" };
            var (result, view) = Open<EmbeddedWebBrowserView>(entry);
            TestProgram.Invoke(() =>
            {
                for (var i = 0; i < 2; i++)
                {
                    view.Find();
                    var find = Gtk.Window.ListToplevels().OfType<Client.Windows.WebviewFindWindow>().Single(w => w.Visible);
                    var buttons = LayoutTests.Descendants(find).OfType<Gtk.Button>().ToList();
                    Assert.DoesNotContain(buttons, b => b.Sensitive && b.Label.StartsWith("Find"));
                    LayoutTests.Descendants(find).OfType<Gtk.Entry>().Single().Text = "SessionTests";
                    buttons.Single(b => b.Label == "Find").Click();
                    Assert.True(buttons.Single(b => b.Label == "Find next").Sensitive);
                    find.Close();
                    while (Gtk.Application.EventsPending())
                    {
                        Gtk.Application.RunIteration();
                    }
                }

                result.Close();
            });
        }

        private static bool Shows(Client.Controls.WebView webView, string script, string text) => Wait(() => TestProgram.Invoke(() =>
        {
            webView.EvaluateJavaScript(script);
            return webView.GetJavaScriptRespond() ?? string.Empty;
        }).Contains(text));

        /// <summary>
        /// A web data entry shown embedded opens its URL in a tab, as its "Open url" asks.
        /// </summary>
        [Fact]
        public void WebDataEntryOpensItsUrlInATab()
        {
            var entry = DataEntryConnectionTypeManager.CreateConnection(DataEntryConnectionType.Web);
            entry.DataEntry.Url = "http://" + Env("TEST_SSH_HOST") + ":" + Env("TEST_HTTP_PORT") + "/";
            var result = TestProgram.Invoke(() => ActionManager.OpenConnection(entry, OpenConnectionMode.OpenEmbedded));
            var webView = TestProgram.Invoke(() => ((Gtk.Box)((EmbeddedWebBrowserView)((Client.Interfaces.IFormConnectionContainer)((EmbeddedConnectionResult)result).EmbeddedContainer).EmbeddedView).Child).Children.OfType<Client.Controls.WebView>().Single());
            Assert.True(Shows(webView, "document.body.innerText", "SessionTests.cs"));
            TestProgram.Invoke(result.Close);
        }

        /// <summary>
        /// The View of a MarkDown note's editor shows its text formatted.
        /// </summary>
        [Fact]
        public void MarkDownNoteViewShowsItsTextFormatted()
        {
            var editor = TestProgram.Invoke(() => new Client.Views.TextEditor.Markdown.MarkDownEditorView { Text = "# door codes" });
            var webView = (Client.Controls.WebView)editor.GetType().GetField("webView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor);
            Assert.True(Shows(webView, "document.querySelector('h1') ? document.querySelector('h1').innerText : ''", "door codes"));
        }

        /// <summary>
        /// The Wayk engine is not here: a Wayk session, as Add entry makes it, says that it cannot connect.
        /// </summary>
        [Fact]
        public void WaykSessionShowsThatItCannotConnect()
        {
            var entry = new Connection { ConnectionType = ConnectionType.WaykNow, Name = "wayk", OpenEmbedded = true, Host = Env("TEST_SSH_HOST") };
            entry.Wayk.Password = "wayk";
            Open<EmbeddedWaykView>(entry);
            Assert.NotNull(ErrorShown());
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
            var (result, view) = Open<EmbeddedTextView>(Document(DocumentConnectionType.TextPlain, "notes.txt", "first line\nsecond line"));
            Assert.Equal("first line" + Environment.NewLine + "second line", TestProgram.Invoke(() => ((Gtk.TextView)((Gtk.ScrolledWindow)view.Child).Child).Buffer.Text));
            TestProgram.Invoke(result.Close);
        }

        /// <summary>
        /// An image document added as its editor saves it (its file's content kept in the entry)
        /// shows in the vault tree, and opening it writes that content for the desktop's
        /// application.
        /// </summary>
        [Fact]
        public void DocumentSavedFromItsEditorShowsInTheTreeAndOpensItsContent() => TestProgram.Invoke(() =>
        {
            var file = Path.Combine(Path.GetTempPath(), "tree-document-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, new byte[] { 0x89, 0x50, 0x4e, 0x47 });
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.Document);
            entry.Name = "tree-document";
            entry.Document.DocumentType = DocumentConnectionType.Image;
            ConnectionManager.UpdateDocument(entry, file);
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);

            UIManager.FrmMain.RefreshView(false);
            var tree = (Client.Views.Controls.ConnectionTreeView)UIManager.FrmMain.TreeSource;
            Assert.NotEqual(Gtk.TreeIter.Zero, tree.FindItem(entry.ID, entry.GroupMain));

            var stored = ConnectionManager.DataSource.GetConnections().Single(c => c.ID == entry.ID);
            DocumentConnector.PrepareProcessStartInfo(stored, out var opened);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(opened));
        });

        [Fact]
        public void ImageAndWebPageDocumentsAreOfferedForAdd()
        {
            Assert.True(Daldevel.RemoteDesktopManager.Services.SupportManager.IsAddSupport(new ImageDocumentTypeDescriptor()));
            Assert.True(Daldevel.RemoteDesktopManager.Services.SupportManager.IsAddSupport(new HtmlDocumentTypeDescriptor()));
        }

        /// <summary>
        /// The PDF editor offers its viewers, so its page saves.
        /// </summary>
        [Fact]
        public void PdfDocumentEditorSaves() => TestProgram.Invoke(() =>
        {
            var file = Path.Combine(Path.GetTempPath(), "editor-document-" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllText(file, "%PDF-1.4");
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.Document);
            entry.Name = "pdf-document";
            entry.Document.DocumentType = DocumentConnectionType.PDF;
            var page = new Client.Views.Connections.DocumentSettings.PDFDocumentSettingsView(entry);
            // The file chosen as the page's browse button puts it in the general page's field.
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            var general = page.GetType().GetField("defaultDocumentSettingsView", flags).GetValue(page);
            ((Gtk.Entry)general.GetType().GetField("txtURI", flags).GetValue(general)).Text = file;
            Assert.True(page.Save());
            Assert.Equal("%PDF-1.4", System.Text.Encoding.ASCII.GetString(entry.Document.Data));
        });

        /// <summary>
        /// An HTML or image document is written to a file that the desktop's application opens.
        /// </summary>
        [Fact]
        public void HtmlDocumentIsWrittenForTheDesktopApplication()
        {
            var entry = Document(DocumentConnectionType.Html, "page.html", "<h1>hello</h1>");
            Assert.IsType<DocumentConnector>(ConnectionTypeManager.FindConnector(entry.ConnectionType, entry.ConnectionSubType).CreateConnector(entry, OpenConnectionMode.Default));
            string fileName = null;
            var start = TestProgram.Invoke(() => DocumentConnector.PrepareProcessStartInfo(entry, out fileName));
            Assert.Equal("xdg-open", start.FileName);
            Assert.Equal("<h1>hello</h1>", File.ReadAllText(fileName));
        }

        /// <summary>
        /// A session view that notes the thread on which the thumbnails overview asks it for its
        /// thumbnail, and gives a blank one.
        /// </summary>
        private class ThumbnailThreadView : BaseEmbeddedView
        {
            public volatile int AskedOn;

            public ThumbnailThreadView(Connection entry) : base(new EmbeddedConnectionResult(ConnectionType.VNC, entry, OpenConnectionMode.Default))
            {
            }

            public override Client.ThumbnailInfo GetThumbnail(int width, int height)
            {
                AskedOn = Thread.CurrentThread.ManagedThreadId;
                return new Client.ThumbnailInfo(this, new Gdk.Pixbuf(Gdk.Colorspace.Rgb, false, 8, width, height));
            }
        }

        /// <summary>
        /// The thumbnails overview lays its tiles in rows and scrolls within its tab: six sessions
        /// keep the main window within the screen.
        /// </summary>
        [Fact]
        public void ThumbnailsOverviewScrollsWithinItsTab()
        {
            var views = TestProgram.Invoke(() => Enumerable.Range(0, 6).Select(i =>
            {
                var opened = new ThumbnailThreadView(new Connection { ConnectionType = ConnectionType.VNC, Name = "thumbnail" + i });
                EmbeddedViewManager.Open(opened.Connection, opened, true, OpenConnectionMode.Default, false);
                return opened;
            }).ToList());
            TestProgram.Invoke(() =>
            {
                EmbeddedViewManager.OpenThumbnailOverview();
                EmbeddedViewManager.TabContainer.CurrentPage = 1;
            });
            Thread.Sleep(1000);
            var (height, rows) = TestProgram.Invoke(() => (EmbeddedViewManager.TabContainer.Toplevel.Allocation.Height,
                Get<Gtk.FlowBox>(EmbeddedViewManager.ThumbnailOverview, "flowContainer").Children.Select(tile => tile.Allocation.Y).Distinct().Count()));
            TestProgram.Invoke(() =>
            {
                EmbeddedViewManager.CloseThumbnailOverview();
                views.ForEach(EmbeddedViewManager.Close);
            });
            Assert.InRange(height, 0, 1000);
            Assert.InRange(rows, 1, 3);
        }

        /// <summary>
        /// The thumbnails overview refreshes its tiles every 3 seconds on the GTK thread: a refresh
        /// on the timer's thread left the main window deaf to clicks, or spinning, once a session
        /// was open.
        /// </summary>
        [Fact]
        public void ThumbnailsOverviewRefreshesOnTheGtkThread()
        {
            var view = TestProgram.Invoke(() =>
            {
                var opened = new ThumbnailThreadView(new Connection { ConnectionType = ConnectionType.VNC, Name = "thumbnail" });
                EmbeddedViewManager.Open(opened.Connection, opened, true, OpenConnectionMode.Default, false);
                EmbeddedViewManager.OpenThumbnailOverview();
                return opened;
            });
            try
            {
                view.AskedOn = 0;
                Assert.True(Wait(() => view.AskedOn != 0));
                Assert.Equal(1, view.AskedOn);
            }
            finally
            {
                TestProgram.Invoke(() =>
                {
                    EmbeddedViewManager.CloseThumbnailOverview();
                    EmbeddedViewManager.Close(view);
                });
            }
        }

        /// <summary>
        /// Open from template with the template selector closed (the blank template, a new Remote
        /// Desktop entry with no host) opens a session for the selected entry's host and port.
        /// </summary>
        [Fact]
        public void OpenFromBlankTemplateOpensASessionForTheEntrysHost()
        {
            var entry = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "rdp-from-blank", Url = "127.0.0.1:" + Env("TEST_RDP_PORT") };
            entry.RDP.UserName = Env("TEST_RDP_USER");
            entry.RDP.Password = Env("TEST_RDP_PASSWORD");
            var opened = TestProgram.Invoke(() =>
            {
                ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);
                UIManager.FrmMain.RefreshView(false);
                var tree = (Client.Views.Controls.ConnectionTreeView)UIManager.FrmMain.TreeSource;
                tree.SelectConnections(new[] { entry });
                GLib.Timeout.Add(100, () =>
                {
                    var selector = Gtk.Window.ListToplevels().OfType<Client.Windows.Select.SelectTemplateWindow>().FirstOrDefault(w => w.Visible);
                    selector?.Respond(Gtk.ResponseType.DeleteEvent);
                    return selector == null;
                });
                ActionStateManager.OpenFromTemplateState.Command(tree);
                return OpenedConnectionManager.Find(entry.ID)?.ConnectionResult;
            });
            try
            {
                Assert.Equal(entry.Url, opened.Connection.Url);
            }
            finally
            {
                TestProgram.Invoke(() => opened?.Close());
            }
        }

        /// <summary>
        /// An RDP entry with embedded RDP data, opened with a custom client (cat, which waits on its
        /// standard input), whose password prompt is cancelled: the client is stopped and the
        /// temporary RDP file is deleted. An entry linked to the user's own file by a relative name
        /// keeps that file.
        /// </summary>
        [Fact]
        public void CancelledRdpPasswordPromptStopsTheClientAndDeletesItsFile()
        {
            var name = "rdp-cancel-" + Guid.NewGuid().ToString("N");
            ConnectionResult Open(Connection entry) => TestProgram.Invoke(() =>
            {
                var answer = GLib.Timeout.Add(100, () =>
                {
                    foreach (var select in Gtk.Window.ListToplevels().OfType<Client.Windows.Select.SelectExternalClientWindow<RDPType>>().Where(w => w.Visible))
                    {
                        var tree = Get<Gtk.TreeView>(select, "treeView");
                        tree.Selection.SelectPath(new Gtk.TreePath((tree.Model.IterNChildren() - 1).ToString()));
                        Get<Gtk.Entry>(select, "txtCustom").Text = "/bin/cat";
                        Get<Gtk.Entry>(select, "txtArguments").Text = "- " + name;
                        select.Respond(Gtk.ResponseType.Ok);
                    }
                    Gtk.Window.ListToplevels().OfType<Client.Views.Login.LoginPasswordView>().Where(w => w.Visible).ToList().ForEach(w => w.Respond(Gtk.ResponseType.Cancel));
                    return true;
                });
                try
                {
                    return ConnectionManager.OpenConnection(entry, OpenConnectionMode.Default);
                }
                finally
                {
                    GLib.Source.Remove(answer);
                }
            });
            bool ClientRuns() => Directory.GetDirectories("/proc").Any(d => { try { return File.ReadAllText(d + "/cmdline").Contains(name); } catch (IOException) { return false; } });

            Assert.Null(Open(new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = name, Data = "embedded", EmbeddedData = System.Text.Encoding.UTF8.GetBytes("full address:s:127.0.0.1") }));
            Assert.True(Wait(() => !ClientRuns() && !File.Exists(Path.Combine(Path.GetTempPath(), name + ".rdp"))));

            File.WriteAllText(name + ".rdp", "full address:s:127.0.0.1");
            try
            {
                Assert.Null(Open(new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = name, RDPFileName = name + ".rdp" }));
                Assert.True(Wait(() => !ClientRuns()));
                Assert.True(File.Exists(name + ".rdp"));
            }
            finally
            {
                File.Delete(name + ".rdp");
            }
        }

        /// <summary>
        /// Start stop on an RDP session's tile shows the session in the tile at the thumbnail's
        /// size, though the tiles fill more rows than the tab shows, and gives it back to its tab.
        /// </summary>
        [Fact]
        public void ThumbnailLivePreviewShowsTheRdpSessionInItsTile()
        {
            var entry = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "rdp", OpenEmbedded = true, Url = "127.0.0.1:" + Env("TEST_RDP_PORT") };
            entry.RDP.UserName = Env("TEST_RDP_USER");
            entry.RDP.Password = Env("TEST_RDP_PASSWORD");
            var (result, rdp) = Open<EmbeddedRDPView>(entry);
            Assert.True(Wait(() => TestProgram.Invoke(() => rdp.Connected)));
            var views = TestProgram.Invoke(() => Enumerable.Range(0, 8).Select(i =>
            {
                var opened = new ThumbnailThreadView(new Connection { ConnectionType = ConnectionType.VNC, Name = "thumbnail" + i });
                EmbeddedViewManager.Open(opened.Connection, opened, true, OpenConnectionMode.Default, false);
                return opened;
            }).ToList());
            var startStop = TestProgram.Invoke(() =>
            {
                EmbeddedViewManager.OpenThumbnailOverview();
                EmbeddedViewManager.TabContainer.CurrentPage = 1;
                var tile = Get<Gtk.FlowBox>(EmbeddedViewManager.ThumbnailOverview, "flowContainer").Children.OfType<Client.Views.Controls.ThumbnailView>().Single(view => view.Controller == rdp);
                return Get<Gtk.Button>(tile, "butStartStop");
            });
            TestProgram.Invoke(startStop.Click);
            Thread.Sleep(1000);
            var height = TestProgram.Invoke(() => Get<Gtk.Widget>(rdp, "control").Allocation.Height);
            TestProgram.Invoke(startStop.Click);
            var parent = TestProgram.Invoke(() => Get<Gtk.Widget>(rdp, "control").Parent);
            TestProgram.Invoke(() =>
            {
                EmbeddedViewManager.CloseThumbnailOverview();
                views.ForEach(EmbeddedViewManager.Close);
                result.Close();
            });
            Assert.InRange(height, 150, 400);
            Assert.Same(rdp, parent);
        }

        /// <summary>
        /// A Google Drive download that fails (the drive is not reached here) leaves the client's
        /// completed actions once the view has handled it, so it holds back no later result.
        /// </summary>
        [Fact]
        public void GoogleDriveFailedDownloadLeavesTheCompletedActions() => GoogleDriveActionLeavesTheCompletedActions(client => client.Download(false, "missing", "missing.txt", 1, null, Path.GetTempPath(), ""));

        /// <summary>
        /// So does a delete from the view's menu, which the view does not register.
        /// </summary>
        [Fact]
        public void GoogleDriveDeleteLeavesTheCompletedActions() => GoogleDriveActionLeavesTheCompletedActions(client => client.Delete("missing"));

        /// <summary>
        /// So does a listing that fails.
        /// </summary>
        [Fact]
        public void GoogleDriveFailedListingLeavesTheCompletedActions() => GoogleDriveActionLeavesTheCompletedActions(client => client.ForceCompleted(client.List("root", false)));

        /// <summary>
        /// The view handles a completed action on the GTK thread, after the UI thread's own work
        /// (such as registering a listing), not on a task beside it and beside another completion.
        /// </summary>
        [Fact]
        public void GoogleDriveCompletedActionWaitsForTheGtkThread()
        {
            var entry = new Connection { ConnectionType = ConnectionType.GoogleDrive, Name = "drive", OpenEmbedded = true };
            entry.GoogleDrive.RefreshToken = "not-a-token";
            var (client, waiting) = TestProgram.Invoke(() =>
            {
                var view = new EmbeddedGoogleDriveView(new EmbeddedConnectionResult(entry.ConnectionType, entry, OpenConnectionMode.Default));
                Assert.True(view.Setup(entry, OpenConnectionMode.Default));
                var drive = (RemoteDesktopManager.GoogleDrive.GoogleDriveClient)typeof(EmbeddedGoogleDriveView).GetField("client", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
                var completed = false;
                drive.Completed += action => completed = true;
                drive.ForceCompleted(drive.List("root", false));
                Assert.True(Wait(() => completed));
                Thread.Sleep(500);
                lock (drive.CompletedActions) return (drive, drive.CompletedActions.Count);
            });

            Assert.Equal(1, waiting);
            Assert.True(Wait(() => { lock (client.CompletedActions) return client.CompletedActions.Count == 0; }));
        }

        private static void GoogleDriveActionLeavesTheCompletedActions(Action<RemoteDesktopManager.GoogleDrive.GoogleDriveClient> start)
        {
            var entry = new Connection { ConnectionType = ConnectionType.GoogleDrive, Name = "drive", OpenEmbedded = true };
            entry.GoogleDrive.RefreshToken = "not-a-token";
            var client = TestProgram.Invoke(() =>
            {
                var view = new EmbeddedGoogleDriveView(new EmbeddedConnectionResult(entry.ConnectionType, entry, OpenConnectionMode.Default));
                Assert.True(view.Setup(entry, OpenConnectionMode.Default));
                return (RemoteDesktopManager.GoogleDrive.GoogleDriveClient)typeof(EmbeddedGoogleDriveView).GetField("client", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
            });
            var completed = false;
            client.Completed += action => completed = true;
            start(client);

            Assert.True(Wait(() => completed));
            Assert.True(Wait(() => { lock (client.CompletedActions) return client.CompletedActions.Count == 0; }));
        }

        /// <summary>
        /// A Wayk Den entry whose server address is not an absolute URI shows the connection error
        /// and is not set up.
        /// </summary>
        [Fact]
        public void WaykDenAddressThatIsNoUriShowsTheConnectionError()
        {
            var entry = new Connection { ConnectionType = ConnectionType.WaykDen, Name = "den", OpenEmbedded = true };
            entry.WaykDen.Host = "den.local";
            var shown = System.Threading.Tasks.Task.Run(ErrorShown);
            Assert.False(TestProgram.Invoke(() => new EmbeddedWaykDenMachinesView(new EmbeddedConnectionResult(entry.ConnectionType, entry, OpenConnectionMode.Default)).Setup(entry, OpenConnectionMode.Default)));
            Assert.NotNull(shown.Result);
        }
    }
}
