using System;
using System.IO;
using System.Linq;
using Client.Views.Controls;
using Client.Views.Login;
using Client.Windows.RDMO;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs over the maker's services, run through the program's own code over their stand-ins,
    /// which keep their accounts and what they are sent in local data.
    /// </summary>
    [Collection("Gtk")]
    public class ServiceStandInTests
    {
        private static readonly string Folder = Environment.GetEnvironmentVariable("STUBS_DATA_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Stubs");

        private static JArray Data(string name)
        {
            var file = Path.Combine(Folder, name + ".json");
            return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
        }

        private static void Keep(string name, object data)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, name + ".json"), JArray.FromObject(data).ToString());
        }

        private static T Field<T>(object window, string name)
        {
            return (T)window.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
        }

        /// <summary>
        /// Answers the next login prompt as a user would.
        /// </summary>
        private static void AnswerLogin(string email, string password)
        {
            GLib.Timeout.Add(200, () =>
            {
                var window = Gtk.Window.ListToplevels().OfType<LoginUsernamePasswordView>().Single(w => w.Visible);
                Field<Gtk.Entry>(window, "txtUsername").Text = email;
                Field<PasswordEntry>(window, "txtPassword").Password = password;
                typeof(LoginUsernamePasswordView).GetMethod("OnOk", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(window, new object[] { null, EventArgs.Empty });
                return false;
            });
        }

        [Fact]
        public void SupportTicketIsSentWithWhatTheUserTyped() => TestProgram.Invoke(() =>
        {
            OptionManager.Options.ErrorEmail = "ann@example.com";
            GLib.Timeout.Add(200, () =>
            {
                var window = Gtk.Window.ListToplevels().OfType<RDMOSendSupportMessageWindow>().Single(w => w.Visible);
                Field<Gtk.Entry>(window, "txtSubject").Text = "Tree refresh";
                Field<Gtk.TextView>(window, "tvDetails").Buffer.Text = "The tree does not refresh.";
                Field<Gtk.Button>(window, "butOk").Click();
                return false;
            });

            Assert.True(RDMOManager.OpenTicket("Ticket"));

            var sent = Data("rdmo-support").Last;
            Assert.Equal(new[] { "ann@example.com", "RDM Ticket - Tree refresh", "<br/>The tree does not refresh." }, new[] { (string)sent["email"], (string)sent["subject"], (string)sent["message"] });
        });

        /// <summary>
        /// The error report's window, opened on a message already written, gives it back when
        /// its OK is pressed.
        /// </summary>
        [Fact]
        public void ErrorReportKeepsItsMessageOnOk() => TestProgram.Invoke(() =>
        {
            GLib.Timeout.Add(200, () =>
            {
                var window = Gtk.Window.ListToplevels().OfType<Client.Windows.ViewLogsFileWindow>().Single(w => w.Visible);
                typeof(Client.Windows.ViewLogsFileWindow).GetMethod("OnOk", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(window, new object[] { null, EventArgs.Empty });
                return false;
            });

            var sent = Daldevel.RemoteDesktopManager.Kernel.Kernel.UIService.ShowRDMOSendErrorMessageView(new EmailInfo { CompanyName = "", Email = "ann@example.com", Message = "The tree does not refresh." });

            Assert.Equal("<br/>The tree does not refresh.", sent?.Message);
        });

        [Fact]
        public void OnlineBackupIsListedAndRestored() => TestProgram.Invoke(() =>
        {
            Keep("rdmo", new[] { new { Email = "ann@example.com", Password = "s3cret" } });
            AnswerLogin("ann@example.com", "wrong");
            Assert.False(RDMOManager.Login(false, false));
            AnswerLogin("ann@example.com", "s3cret");
            Assert.True(RDMOManager.Login(false, false));
            // A copy: the current data source must not back up online in the tests that follow.
            var dataSource = ConnectionManager.DataSource.Clone();
            dataSource.OnlineBackupDataSourceName = "office";
            dataSource.BackupConnectionType = BackupConnectionType.Online;
            var entries = new[] { new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.SSHShell, Name = "web01" }, new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.SSHShell, Name = "db01" } };

            Assert.True(BackupManager.BackupForce(dataSource, entries, entries.Length));

            var history = RDMOManager.GetBackupHistory("office");
            Assert.Equal(2, history[0].EntryCount);
            Assert.Equal(new[] { "web01", "db01" }, RDMOManager.Restore("office", history[0].ID).Select(c => c.Name));
            RDMOManager.Logout(true);
        });

        [Fact]
        public void BackUpNowAfterAnEditAndRestoreToANewDataSource() => WithOnlineBackup("branch", edited =>
        {
            ConnectionManager.AddConnections(edited, new[] { new Connection { ConnectionType = ConnectionType.SSHShell, Name = "branch-web", Host = "127.0.0.1" }, new Connection { ConnectionType = ConnectionType.SSHShell, Name = "branch-db", Host = "127.0.0.1" } }.ToList());

            // Root settings saves an edited copy of the root, as the editor hands it back.
            var root = EngineCurrencyManager.DataSourceEngine.RootConnection;
            var rootEdit = root.Clone();
            rootEdit.Description = "branch root " + Guid.NewGuid().ToString("N");
            ConnectionManager.SaveConnection(edited, rootEdit, root);

            ActionManager.ExecuteBackup();

            var history = RDMOManager.GetBackupHistory("branch");
            Assert.True(history[0].ManualBackup);
            Assert.Contains(RDMOManager.Restore("branch", history[0].ID), c => c.ConnectionType == ConnectionType.Root && c.Description == rootEdit.Description);
            var name = "restored " + Guid.NewGuid().ToString("N");
            BackupManager.RestoreToNewDatasource("branch", history[0].ID.ToString(), name);
            var restored = DataSourceManager.DataSources.Single(d => d.Name == name);
            Assert.Equal(new[] { "branch-db", "branch-web" }, restored.GetConnections().Select(c => c.Name).Where(n => n.StartsWith("branch")).OrderBy(n => n));
        });

        /// <summary>
        /// Another data source's backup restored into the current one: its root takes the place of the
        /// current root (one root row, the current root's ID) and its entries are added.
        /// </summary>
        [Fact]
        public void RestoreIntoTheCurrentDataSourceReplacesItsRoot() => WithOnlineBackup("office-root", edited =>
        {
            string shown = null;
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.MessageDialog>().Where(d => d.Visible))
                {
                    shown = dialog.Text;
                    dialog.Respond(Gtk.ResponseType.Ok);
                }
                return true;
            });
            try
            {
                // The current data source keeps its root in a row.
                var root = EngineCurrencyManager.DataSourceEngine.RootConnection;
                ConnectionManager.SaveConnection(edited, root.Clone(), root);
                var backupRoot = Connection.CreateRoot();
                backupRoot.Description = "office root " + Guid.NewGuid().ToString("N");
                var entries = new[] { backupRoot, new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.SSHShell, Name = "office-web" }, new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.SSHShell, Name = "office-db" } };
                Assert.True(BackupManager.BackupForce(edited, entries, 2));

                BackupManager.Restore(RDMOManager.GetBackupHistory("office-root")[0].ID.ToString());

                var restored = edited.GetConnections();
                var restoredRoot = Assert.Single(restored, c => c.ConnectionType == ConnectionType.Root);
                Assert.Equal(new object[] { root.ID, backupRoot.Description }, new object[] { restoredRoot.ID, restoredRoot.Description });
                Assert.Equal(new[] { "office-db", "office-web" }, restored.Select(c => c.Name).Where(n => n.StartsWith("office-")).OrderBy(n => n));
                Assert.DoesNotContain(EngineCurrencyManager.DataSourceEngine.Connections, c => c.ConnectionType == ConnectionType.Root);
                Assert.Null(shown);
            }
            finally
            {
                GLib.Source.Remove(answer);
            }
        });

        /// <summary>
        /// The automatic backup right after an entry's edit holds the entry as saved.
        /// </summary>
        [Fact]
        public void AutomaticBackupAfterAnEntrysEditHoldsTheEdit() => WithOnlineBackup("depot", edited =>
        {
            var entry = new Connection { ConnectionType = ConnectionType.SSHShell, Name = "depot-web", Host = "10.1.0.21" };
            ConnectionManager.AddConnection(edited, entry);

            // The editor hands back an edited copy of the entry.
            var edit = entry.Clone();
            edit.Name = "depot-web " + Guid.NewGuid().ToString("N");
            edit.Host = "10.1.0.99";
            ConnectionManager.SaveConnection(edited, edit, entry);

            Assert.Contains(RDMOManager.Restore("depot", RDMOManager.GetBackupHistory("depot")[0].ID), c => c.Name == edit.Name && c.Host == "10.1.0.99");
        });

        /// <summary>
        /// A sub entry's edit from its editor is saved with its parent and held by the automatic
        /// backup right after.
        /// </summary>
        [Fact]
        public void AutomaticBackupAfterASubEntrysEditHoldsTheEdit() => WithOnlineBackup("depot-sub", edited =>
        {
            var parent = new Connection { ConnectionType = ConnectionType.SSHShell, Name = "depot-gateway", Host = "10.1.0.1" };
            parent.AddChild(new Connection { ConnectionType = ConnectionType.SSHShell, Name = "depot-db", Host = "10.1.0.21" });
            ConnectionManager.AddConnection(edited, parent);
            ConnectionManager.RefreshConnections();
            var name = "depot-db " + Guid.NewGuid().ToString("N");
            GLib.Timeout.Add(100, () =>
            {
                var editor = Gtk.Window.ListToplevels().OfType<Client.Windows.ConnectionSettings.BaseConnectionSettingsWindow>().FirstOrDefault(w => w.Visible);
                if (editor != null)
                {
                    var entry = (Connection)typeof(Client.Windows.ConnectionSettings.BaseConnectionSettingsWindow).GetProperty("Connection", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(editor);
                    entry.Name = name;
                    editor.Respond(Gtk.ResponseType.Accept);
                }
                return editor == null;
            });

            ActionManager.EditConnection(EngineCurrencyManager.DataSourceEngine.FindConnection(parent.ID).Children[0]);

            Assert.Equal(name, edited.GetConnections().Single(c => c.ID == parent.ID).Children.Single().Name);
            Assert.Equal(name, RDMOManager.Restore("depot-sub", RDMOManager.GetBackupHistory("depot-sub")[0].ID).Single(c => c.ID == parent.ID).Children.Single().Name);
        });

        /// <summary>
        /// A sign-in from the backup subscription window, which the automatic backup opens while
        /// signed out, shows in File > Backup: its Log in is hidden.
        /// </summary>
        [Fact]
        public void SignInFromTheBackupSubscriptionWindowShowsInTheBackupMenu() => TestProgram.Invoke(() =>
        {
            Keep("rdmo", new[] { new { Email = "ann@example.com", Password = "s3cret" } });
            var menu = Field<Client.Menus.MainMenu>(UIManager.FrmMain, "mainMenu");
            var login = (Gtk.Widget)Field<System.Collections.Generic.List<ActionButton>>(menu, "actionButtons").Single(b => b.ActionState == ActionStateManager.BackupLoginState);
            menu.SetControlStates();
            var window = new Client.Windows.RDMOBackupSubscriptionWindow();
            try
            {
                AnswerLogin("ann@example.com", "s3cret");
                typeof(Client.Windows.RDMOBackupSubscriptionWindow).GetMethod("OnLogin", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(window, new object[] { null, EventArgs.Empty });
                Assert.False(login.Visible);
            }
            finally
            {
                window.Destroy();
                RDMOManager.Logout(true);
            }
        });

        /// <summary>
        /// The Create account links of the backup subscription window and of the Hub Personal data
        /// source view open the account page in the desktop's browser.
        /// </summary>
        [Fact]
        public void CreateAccountLinksOpenTheAccountPage() => TestProgram.Invoke(() =>
        {
            var bin = Path.Combine(TestProgram.Home, "bin");
            var opened = Path.Combine(bin, "opened");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> \"" + opened + "\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            File.Delete(opened);
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                Field<Gtk.LinkButton>(new Client.Windows.RDMOBackupSubscriptionWindow(), "lnkCreateAccount").Click();
                Field<Gtk.LinkButton>(new Client.Views.DataSources.HubPersonalConnectionView(new HubPersonalConnectionDataSource(), false), "lnkCreateAccount").Click();
                for (var wait = 0; wait < 100 && (!File.Exists(opened) || File.ReadAllLines(opened).Length < 2); wait++)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Assert.Equal(2, File.ReadAllLines(opened).Count(line => line.Contains("/default.aspx")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        });

        /// <summary>
        /// Entries saved in a batch (as File > Import adds them) are held, with the root, by the
        /// backup made when the batch ends.
        /// </summary>
        [Fact]
        public void AutomaticBackupAfterABatchHoldsTheRootAndItsEntries()
        {
            var name = "import " + Guid.NewGuid().ToString("N");
            WithOnlineBackup(name, edited =>
            {
                edited.BeginBatch();
                ConnectionManager.AddConnection(edited, new Connection { ConnectionType = ConnectionType.SSHShell, Name = "imp-parent", Host = "127.0.0.1" });
                edited.EndBatch();

                var backup = RDMOManager.Restore(name, Assert.Single(RDMOManager.GetBackupHistory(name)).ID);
                Assert.Equal(ConnectionType.Root, backup[0].ConnectionType);
                Assert.Contains(backup, c => c.Name == "imp-parent");
            });
        }

        /// <summary>
        /// Login in the backup subscription window keeps the window open and shows the account that
        /// signed in there, not the one signed in from the menu before.
        /// </summary>
        [Fact]
        public void LoginInTheBackupSubscriptionWindowKeepsItOpenAndShowsItsAccount() => TestProgram.Invoke(() =>
        {
            Keep("rdmo", new[] { new { Email = "gus@example.com", Password = "s3cret" }, new { Email = "fay@example.com", Password = "s3cret" } });
            OptionManager.Options.RDMOUserName = "gus@example.com";
            var window = new Client.Windows.RDMOBackupSubscriptionWindow();
            var responded = false;
            window.Response += (o, args) => responded = true;
            try
            {
                AnswerLogin("fay@example.com", "s3cret");
                Field<Gtk.Button>(window, "butLogin").Click();
                Assert.Equal(new object[] { false, "fay@example.com" }, new object[] { responded, Field<Gtk.Label>(window, "lblAccount").Text });
            }
            finally
            {
                window.Destroy();
                RDMOManager.Logout(true);
            }
        });

        /// <summary>
        /// The restore wizard's master key takes input only for the encrypted file target.
        /// </summary>
        [Fact]
        public void RestoreWizardMasterKeyFollowsTheTarget() => TestProgram.Invoke(() =>
        {
            var window = new Client.Windows.RDMOBackupRestoreWizardWindow(new Daldevel.RemoteDesktopManager.Business.Entities.RDMOBackupHistory { ID = 1 });
            var masterKey = Field<Gtk.Widget>(window, "txtMasterKey");
            var shown = new System.Collections.Generic.List<bool> { masterKey.Sensitive };
            foreach (var target in new[] { "radFileWithEncryption", "radAddNewDataSource" })
            {
                Field<Gtk.RadioButton>(window, target).Active = true;
                shown.Add(masterKey.Sensitive);
            }
            window.Destroy();
            Assert.Equal(new[] { false, true, false }, shown);
        });

        /// <summary>
        /// Runs the body signed in to the online backup, on an edited copy of the current data source
        /// that backs up online under the given name, as the data sources window hands it back and
        /// it becomes the current one.
        /// </summary>
        private static void WithOnlineBackup(string name, Action<BaseConnectionDataSource> body) => TestProgram.Invoke(() =>
        {
            Keep("rdmo", new[] { new { Email = "ann@example.com", Password = "s3cret" } });
            AnswerLogin("ann@example.com", "s3cret");
            Assert.True(RDMOManager.Login(false, false));
            var original = ConnectionManager.DataSource;
            var edited = original.Clone();
            edited.BackupConnectionType = BackupConnectionType.Online;
            edited.OnlineBackupDataSourceName = name;
            try
            {
                ConnectionManager.DataSource = edited;
                body(edited);
            }
            finally
            {
                ConnectionManager.DataSource = original;
                RDMOManager.Logout(true);
            }
        });

        /// <summary>
        /// Opens, as the current data source, the server at the port as the user; it is kept in opened.
        /// </summary>
        private static void OpenServer(System.Collections.Generic.List<BaseConnectionDataSource> opened, int port, string user, string password)
        {
            opened.Add(new RDMSConnectionDataSource { ID = Guid.NewGuid(), Name = user, Server = "http://127.0.0.1:" + port, UserName = user, Password = password, PingOnlineMethod = PingOnlineMethod.Disabled });
            OptionManager.Options.DataSourceList.Add(opened.Last());
            ConnectionManager.ClearLoadedDataSource();
            ConnectionManager.DataSource = opened.Last();
        }

        private static BaseConnectionDataSource OnlineBackup(string name)
        {
            var dataSource = ConnectionManager.DataSource.Clone();
            dataSource.BackupConnectionType = BackupConnectionType.Online;
            dataSource.OnlineBackupDataSourceName = name;
            Assert.True(BackupManager.BackupForce(dataSource, new[] { new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.SSHShell, Name = "web01" } }, 1));
            return dataSource;
        }

        /// <summary>
        /// The Backup tab's Backup name lists the account's online backups; Select fills the chosen one.
        /// </summary>
        [Fact]
        public void BackupNameIsChosenFromTheAccountsBackups() => TestProgram.Invoke(() =>
        {
            var email = "backup-" + Guid.NewGuid().ToString("N") + "@example.com";
            Keep("rdmo", new[] { new { Email = email, Password = "s3cret" } });
            AnswerLogin(email, "s3cret");
            Assert.True(RDMOManager.Login(false, false));
            OnlineBackup("office");
            var dataSource = OnlineBackup("branch");
            var listed = new System.Collections.Generic.List<string>();
            GLib.Timeout.Add(200, () =>
            {
                var selector = Gtk.Window.ListToplevels().OfType<Client.Windows.Select.OnlineBackupSelectorWindow>().Single(w => w.Visible);
                var tree = Field<Gtk.TreeView>(selector, "treeView");
                tree.Model.Foreach((model, path, iter) => { listed.Add((string)model.GetValue(iter, 0)); return false; });
                tree.Selection.SelectPath(new Gtk.TreePath("0"));
                Field<Gtk.Button>(selector, "butSelect").Click();
                return false;
            });

            var view = new Client.Views.DataSources.BackupDataSourceView(dataSource);
            typeof(Client.Views.DataSources.BackupDataSourceView).GetMethod("OnBackupName", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(view, new object[] { null, EventArgs.Empty });
            Assert.Equal(new[] { "office", "branch" }, listed);
            Assert.Equal("office", Field<Gtk.Entry>(view, "txtBackupName").Text);
            RDMOManager.Logout(true);
        });

        /// <summary>
        /// Create waits for a new backup name, and Enter in the name field creates it.
        /// </summary>
        [Fact]
        public void NewBackupNameIsCreatedWithEnter() => TestProgram.Invoke(() =>
        {
            var selector = new Client.Windows.Select.OnlineBackupSelectorWindow(new[] { "office" });
            var response = Gtk.ResponseType.None;
            selector.Response += (o, args) => response = args.ResponseId;
            Assert.False(Field<Gtk.Button>(selector, "butCreate").Sensitive);
            Field<Gtk.Entry>(selector, "txtNewBackup").Text = "weekly";
            Field<Gtk.Entry>(selector, "txtNewBackup").Activate();
            Assert.Equal(new object[] { Gtk.ResponseType.Accept, "weekly" }, new object[] { response, selector.BackupDataSourceName });
            selector.Destroy();
        });

        /// <summary>
        /// A backup's star and note are kept, a deleted backup is gone, and the next backup takes a new number.
        /// </summary>
        [Fact]
        public void BackupHistoryKeepsStarAndNoteAndDropsADeletedBackup() => TestProgram.Invoke(() =>
        {
            Keep("rdmo", new[] { new { Email = "ann@example.com", Password = "s3cret" } });
            AnswerLogin("ann@example.com", "s3cret");
            Assert.True(RDMOManager.Login(false, false));
            var name = "history " + Guid.NewGuid().ToString("N");
            for (var i = 0; i < 3; i++)
            {
                OnlineBackup(name);
            }
            var ids = RDMOManager.GetBackupHistory(name).Select(b => b.ID).ToArray();

            Assert.Equal(RDMOSaveBackupResult.Success, RDMOManager.StarBackupHistory(name, ids[0], true));
            Assert.Equal(RDMOSaveBackupResult.Success, RDMOManager.SaveBackupHistoryNote(name, ids[1], "before upgrade"));
            Assert.Equal(RDMODeleteResult.Success, RDMOManager.DeleteBackupHistory(name, ids[2]));
            OnlineBackup(name);

            var history = RDMOManager.GetBackupHistory(name);
            Assert.Equal(new[] { ids[0], ids[1] }, history.Skip(1).Select(b => b.ID));
            Assert.True(history[0].ID > ids[0]);
            Assert.True(history[1].Star);
            Assert.Equal("before upgrade", history[2].Note);
            RDMOManager.Logout(true);
        });

        [Fact]
        public void OnlineDriveEntriesAreReadBackFromTheDrive() => TestProgram.Invoke(() =>
        {
            Keep("rdmo", new[] { new { Email = "ann@example.com", Password = "s3cret" } });
            var id = Guid.NewGuid();
            var fileName = id.ToString("N") + ".dod";
            DaldevelOnlineDriveConnectionDataSource Drive() => new DaldevelOnlineDriveConnectionDataSource { ID = id, UserName = "ann@example.com", FileName = fileName, MasterKeyPassword = "drive key", PromptForMasterKeyPassword = false };
            var dataSource = Drive();
            AnswerLogin("ann@example.com", "s3cret");
            dataSource.SaveConnection(new Connection { ConnectionType = ConnectionType.SSHShell, Name = "web01", Host = "127.0.0.1" });
            dataSource.SaveConnection(new Connection { ConnectionType = ConnectionType.SSHShell, Name = "db01", Host = "127.0.0.1" });
            // Another computer: no local copy, the same account.
            File.Delete(dataSource.GetDataSourceFileName());

            var other = Drive();
            AnswerLogin("ann@example.com", "s3cret");
            Assert.Equal(new[] { "db01", "web01" }, other.GetConnections().Select(c => c.Name).OrderBy(n => n));
            Assert.Contains(fileName, other.Client.GetDriveDataSources().Select(d => d.Name));
        });

        [Fact]
        public void PassportalCredentialResolvesItsItem() => TestProgram.Invoke(() =>
        {
            Keep("passportal", new[] { new { Url = "https://acme.passportalmsp.com", Username = "tech", Password = "pp-pass", Passwords = new[] { new { Id = "41", Username = "administrator", ClientName = "Acme", Password = "Adm1n!" } } } });
            var credential = new Connection { ConnectionType = ConnectionType.Credentials, Name = "passportal" };
            credential.Credentials.CredentialType = CredentialResolverConnectionType.PassPortal;
            credential.Credentials.PassPortalHostMode = PassPortalHostMode.Endpoint;
            credential.Credentials.PassPortalEndPoint = "acme";
            credential.Credentials.PassPortalUsername = "tech";
            credential.Credentials.PassPortalPassword = "pp-pass";
            credential.Credentials.PassPortalPasswordID = "41";
            credential.Credentials.PassPortalPasswordUserName = "administrator";
            var owner = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "server", CredentialConnectionID = credential.ID.ToString() };

            var resolver = CredentialTypeManager.ResolveCredentials(credential, owner);

            Assert.Equal(new[] { "administrator", "Adm1n!" }, new[] { resolver.UserName, resolver.Password });
        });

        [Fact]
        public void OnlineServiceDataSourceSignsInAndKeepsItsEntries() => TestProgram.Invoke(() =>
        {
            var userName = "rdmo-" + Guid.NewGuid().ToString("N");
            var id = Guid.NewGuid();
            Keep("rdmo-datasources", new[] { new { ID = id, Name = "office", Description = "Office vault", Owner = userName } });
            RDMOConnectionDataSource Online() => new RDMOConnectionDataSource { UserName = userName, DataSourceID = id.ToString() };
            string[] names = null;
            var refused = OnlineDataSourceTests.SignIn(userName, () =>
            {
                var dataSource = Online();
                Assert.Equal(new[] { "office" }, dataSource.GetDataSources(dataSource.Server, userName).Rows.Cast<System.Data.DataRow>().Select(r => (string)r["DataSourceName"]));
                var web = new Connection { ConnectionType = ConnectionType.SSHShell, Name = "web01", Host = "127.0.0.1" };
                dataSource.SaveConnection(web);
                dataSource.SaveConnection(new Connection { ConnectionType = ConnectionType.SSHShell, Name = "db01", Host = "127.0.0.1" });
                dataSource.SaveConnection(new Connection { ConnectionType = ConnectionType.SSHShell, Name = "old", Host = "127.0.0.1" });
                dataSource.DeleteConnection(dataSource.GetConnections().Single(c => c.Name == "old"));

                // Another start: the kept sign-in opens the data source again.
                var other = Online();
                other.GetDataSourceSettings();
                names = other.GetConnections().Select(c => c.Name).OrderBy(n => n).ToArray();
            });
            Assert.Contains("wrong", refused);
            Assert.Equal(new[] { "db01", "web01" }, names);
        });

        [Fact]
        public void OnlineServiceEntriesShowOnceAdded() => TestProgram.Invoke(() =>
        {
            var userName = "rdmo-" + Guid.NewGuid().ToString("N");
            var id = Guid.NewGuid();
            Keep("rdmo-datasources", new[] { new { ID = id, Name = "office", Description = "Office vault", Owner = userName } });
            var previous = ConnectionManager.DataSource;
            var shown = new System.Collections.Generic.List<string>();
            OnlineDataSourceTests.SignIn(userName, () =>
            {
                var dataSource = new RDMOConnectionDataSource { UserName = userName, DataSourceID = id.ToString(), PingOnlineMethod = PingOnlineMethod.FromLastLoginStatus };
                ConnectionManager.DataSource = dataSource;
                try
                {
                    ConnectionManager.RefreshConnections(dataSource.Engine);
                    foreach (var name in new[] { "web01", "db01", "app01" })
                    {
                        ConnectionManager.AddConnection(dataSource, new Connection { ConnectionType = ConnectionType.SSHShell, Name = name, Host = "127.0.0.1" });
                        // The tree is drawn again only when the refresh tells a change.
                        Assert.True(ConnectionManager.RefreshConnections(dataSource.Engine));
                        shown.Add(string.Join(",", ConnectionManager.Connections.Where(c => c.ConnectionType == ConnectionType.SSHShell).Select(c => c.Name).OrderBy(n => n)));
                    }
                }
                finally
                {
                    ConnectionManager.DataSource = previous;
                    ConnectionManager.ClearLoadedDataSource();
                    ConnectionManager.LoadConnections(previous);
                }
            });
            Assert.Equal(new[] { "web01", "db01,web01", "app01,db01,web01" }, shown);
        });

        [Fact]
        public void WaykDenSignsInAndListsItsMachines() => TestProgram.Invoke(() =>
        {
            var userName = "den-" + Guid.NewGuid().ToString("N");
            var den = "https://" + userName + ".den.example";
            var servers = Guid.NewGuid();
            var entry = new Connection { ConnectionType = ConnectionType.WaykDen, Name = "den", OpenEmbedded = true };
            entry.WaykDen.Host = den;
            Daldevel.RemoteDesktopManager.Business.Connectors.Results.ConnectionResult result = null;
            string[] machines = null;
            var refused = OnlineDataSourceTests.SignIn(userName, () =>
            {
                Keep("waykden", new[] { new { Url = den, Authority = OptionManager.Options.DaldevelAccountUrl, ClientId = "wayk-den", Scope = new[] { "openid", "offline_access" }, MachineGroups = new[] { new { Id = servers, Name = "Servers" } },
                    Servers = new[] { new { Id = Guid.NewGuid(), MachineName = "web01", DisplayName = "Web 01", UserAgent = "WaykNow/2020.3.0 (Linux)", DenId = "101", GroupId = servers }, new { Id = Guid.NewGuid(), MachineName = "db01", DisplayName = "DB 01", UserAgent = "WaykNow/2020.3.0 (Linux)", DenId = "102", GroupId = servers } } } });
                result = ConnectionManager.OpenConnection(entry, OpenConnectionMode.Default);
            });
            try
            {
                var view = ((Client.Interfaces.IFormConnectionContainer)((Daldevel.RemoteDesktopManager.Business.Connectors.Results.EmbeddedConnectionResult)result).EmbeddedContainer).EmbeddedView;
                var store = Field<Gtk.ListStore>(view, "storeMachines");
                // The rows are added on the GTK thread once both lists have come.
                for (var i = 0; i < 100 && store.IterNChildren() == 0; i++)
                {
                    System.Threading.Thread.Sleep(50);
                    while (Gtk.Application.EventsPending())
                    {
                        Gtk.Application.RunIteration();
                    }
                }
                machines = Enumerable.Range(0, store.IterNChildren()).Select(i => { store.IterNthChild(out var iter, i); return (string)store.GetValue(iter, 1) + "/" + store.GetValue(iter, 2); }).OrderBy(m => m).ToArray();
            }
            finally
            {
                result?.Close();
            }
            Assert.Contains("wrong", refused);
            Assert.Equal(new[] { "DB 01/Servers", "Web 01/Servers" }, machines);
        });

        [Fact]
        public void ServerDataSourceSignsInAndKeepsItsEntries() => TestProgram.Invoke(() =>
        {
            Keep("rdms", new[] { new { UserName = "ann", Password = "s3cret" } });
            var messages = new System.Collections.Generic.List<string>();
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.Dialog>().Where(d => d.Visible))
                {
                    messages.Add((dialog as Gtk.MessageDialog)?.Text ?? dialog.Title);
                    dialog.Respond(Gtk.ResponseType.Close);
                }
                return true;
            });
            var id = Guid.NewGuid();
            RDMSConnectionDataSource Server(string password) => new RDMSConnectionDataSource { ID = id, Server = "http://127.0.0.1:18555", UserName = "ann", Password = password };
            try
            {
                Assert.Throws<RDMSLoginException>(() => Server("wrong").Login(true));
                var dataSource = Server("s3cret");
                dataSource.Login(true);
                var web = new Connection { ConnectionType = ConnectionType.SSHShell, Name = "web01", Host = "127.0.0.1" };
                dataSource.SaveConnection(web);
                dataSource.SaveConnection(new Connection { ConnectionType = ConnectionType.SSHShell, Name = "db01", Host = "127.0.0.1" });
                dataSource.DeleteConnection(web);

                var other = Server("s3cret");
                other.Login(true);
                other.GetDataSourceSettings();
                Assert.Equal(new[] { "db01" }, other.GetConnections().Select(c => c.Name));
                // The data source's information (read before each save through the program's subscription check) answers.
                Assert.Equal(1, other.Client.GetDataSourceInfo().ConnectionCount);
            }
            finally
            {
                GLib.Source.Remove(answer);
            }
            Assert.Equal(new[] { "Invalid user name or password please verify your credentials" }, messages);
        });

        /// <summary>
        /// The server data source opened as the current one, as choosing it does: it opens with no
        /// message for an administrator, who adds two entries and finds them when it is opened
        /// again, and for a user.
        /// </summary>
        [Fact]
        public void ServerDataSourceOpensAsTheCurrentOneAndKeepsTwoEntries() => TestProgram.Invoke(() =>
        {
            Keep("rdms", new object[] { new { ID = Guid.NewGuid(), UserName = "ann", Password = "s3cret", IsAdministrator = true }, new { ID = Guid.NewGuid(), UserName = "bob", Password = "b0b", CanAdd = true }, new { ID = Guid.NewGuid(), UserName = "carl", Password = "c4rl" } });
            Keep("rdms-entries-18557", new object[0]);
            Keep("rdms-settings-18557", new object[0]);
            var messages = new System.Collections.Generic.List<string>();
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.Dialog>().Where(d => d.Visible && !(d is Client.Windows.WaitProgressWindow)))
                {
                    messages.Add((dialog as Gtk.MessageDialog)?.Text ?? dialog.Title);
                    dialog.Respond(Gtk.ResponseType.Close);
                }
                return true;
            });
            var previous = ConnectionManager.DataSource;
            var opened = new System.Collections.Generic.List<BaseConnectionDataSource>();
            void Open(string user, string password) => OpenServer(opened, 18557, user, password);
            try
            {
                Open("ann", "s3cret");
                Assert.True(RootConnectionManager.CanAddInRoot);
                // The administrator grants the batch window's "Add in root" to bob on the permission window's entries page.
                var addInRoot = new Client.Views.DataSourcesPermissions.DataSourcePermissionsView(opened.Last(), SecurityManager.DefaultManager, "entries").FindPermissionEditor(SecurityRoleDataSourceRight.Connection_Root_AddIn);
                addInRoot.BatchEdit(new[] { "bob|u" });
                Assert.True(addInRoot.Save());
                ConnectionManager.AddConnection(opened.Last(), new Connection { ConnectionType = ConnectionType.SSHShell, Name = "web01", Host = "127.0.0.1" });
                ConnectionManager.AddConnection(opened.Last(), new Connection { ConnectionType = ConnectionType.SSHShell, Name = "db01", Host = "127.0.0.1" });

                // A user's security reads the server's groups; a user sees the root's entries from the first load, and
                // adds in the root with the add right of its record and the root's add permission of the data source.
                Open("bob", "b0b");
                Assert.Equal(new[] { "db01", "web01" }, ConnectionManager.Connections.Select(c => c.Name).OrderBy(n => n));
                Assert.True(RootConnectionManager.CanAddInRoot);
                ConnectionManager.AddConnection(opened.Last(), new Connection { ConnectionType = ConnectionType.SSHShell, Name = "app01", Host = "127.0.0.1" });
                Open("carl", "c4rl");
                Assert.False(RootConnectionManager.CanAddInRoot);
                Open("ann", "s3cret");
                Assert.Equal(new[] { "app01", "db01", "web01" }, ConnectionManager.Connections.Where(c => c.ConnectionType == ConnectionType.SSHShell).Select(c => c.Name).OrderBy(n => n));
            }
            finally
            {
                GLib.Source.Remove(answer);
                ConnectionManager.DataSource = previous;
                opened.ForEach(d => OptionManager.Options.DataSourceList.Remove(d));
            }
            Assert.Empty(messages);
        });

        /// <summary>
        /// The batch grant from the root's Permissions page, as an administrator picks a user and ticks View and Add:
        /// OK waits for the tick boxes, the page's Read and Add editors take the user, and after a save only that
        /// user may add in the root.
        /// </summary>
        [Fact]
        public void BatchGrantOfViewAndAddOnTheRootLetsOnlyThatUserAdd() => TestProgram.Invoke(() =>
        {
            Keep("rdms", new object[] { new { ID = Guid.NewGuid(), UserName = "ann", Password = "s3cret", IsAdministrator = true }, new { ID = Guid.NewGuid(), UserName = "bob", Password = "b0b", CanAdd = true }, new { ID = Guid.NewGuid(), UserName = "carl", Password = "c4rl", CanAdd = true } });
            Keep("rdms-entries-18558", new object[0]);
            Keep("rdms-settings-18558", new[] { new { Permissions = new[] { new { Right = "Creation", Override = "AllUsersAllowed" } } } });
            var okStates = new System.Collections.Generic.List<bool>();
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var window in Gtk.Window.ListToplevels().OfType<Client.Windows.BatchGrantPermissionWindow>().Where(w => w.Visible))
                {
                    var roles = Field<Gtk.TreeView>(window, "tvRolesList");
                    roles.Model.Foreach((model, path, iter) =>
                    {
                        if ((string)model.GetValue(iter, 1) == "bob")
                            roles.Selection.SelectIter(iter);
                        return false;
                    });
                    roles.ActivateRow(roles.Selection.GetSelectedRows()[0], roles.Columns[0]);
                    okStates.Add(Field<Gtk.Button>(window, "butOk").Sensitive);
                    Field<Gtk.CheckButton>(window, "chkView").Active = true;
                    Field<Gtk.CheckButton>(window, "chkAdd").Active = true;
                    okStates.Add(Field<Gtk.Button>(window, "butOk").Sensitive);
                    window.Respond(Gtk.ResponseType.Ok);
                }
                return true;
            });
            var previous = ConnectionManager.DataSource;
            var opened = new System.Collections.Generic.List<BaseConnectionDataSource>();
            void Open(string user, string password) => OpenServer(opened, 18558, user, password);
            try
            {
                Open("ann", "s3cret");
                var root = RootConnectionManager.CreateNoneRootConnection();
                var page = new Client.Views.Connections.ConnectionPermissionsSettingsView(root);
                page.GetType().GetMethod("OnBatchGrantPermission", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(page, new object[] { null, EventArgs.Empty });
                Assert.True(page.Save());
                ConnectionManager.AddConnection(opened.Last(), root);
                Open("bob", "b0b");
                Assert.True(RootConnectionManager.CanAddInRoot);
                Open("carl", "c4rl");
                Assert.False(RootConnectionManager.CanAddInRoot);
                Assert.Equal(new[] { "bob|u" }, RootConnectionManager.RootConnection.Security.GetPermissions(SecurityRoleRight.View).Roles);
            }
            finally
            {
                GLib.Source.Remove(answer);
                ConnectionManager.DataSource = previous;
                opened.ForEach(d => OptionManager.Options.DataSourceList.Remove(d));
            }
            Assert.Equal(new[] { false, true }, okStates);
        });

        /// <summary>
        /// The batch grant window and the role browser leave out the users and groups whose ID
        /// their caller excludes.
        /// </summary>
        [Fact]
        public void BatchGrantWindowAndRoleBrowserLeaveOutTheExcludedUsers() => TestProgram.Invoke(() =>
        {
            var bob = Guid.NewGuid();
            Keep("rdms", new object[] { new { ID = Guid.NewGuid(), UserName = "ann", Password = "s3cret", IsAdministrator = true }, new { ID = bob, UserName = "bob", Password = "b0b" }, new { ID = Guid.NewGuid(), UserName = "carl", Password = "c4rl" } });
            Keep("rdms-entries-18559", new object[0]);
            Keep("rdms-settings-18559", new object[0]);
            var previous = ConnectionManager.DataSource;
            var opened = new System.Collections.Generic.List<BaseConnectionDataSource>();
            var names = new System.Collections.Generic.List<string>();
            try
            {
                OpenServer(opened, 18559, "ann", "s3cret");
                foreach (Gtk.Dialog window in new Gtk.Dialog[] { new Client.Windows.BatchGrantPermissionWindow(SecurityManager.DefaultManager, new System.Collections.Generic.List<Guid> { bob }), new Client.Windows.SecurityRoleBrowserWindow(SecurityManager.DefaultManager, new System.Collections.Generic.List<Guid> { bob }) })
                {
                    Field<Gtk.ListStore>(window, "storeRoles").Foreach((model, path, iter) => { names.Add((string)model.GetValue(iter, 1)); return false; });
                    window.Destroy();
                }
            }
            finally
            {
                ConnectionManager.DataSource = previous;
                opened.ForEach(d => OptionManager.Options.DataSourceList.Remove(d));
            }
            Assert.Equal(2, names.Count(n => n == "carl"));
            Assert.DoesNotContain("bob", names);
        });

        /// <summary>
        /// With the ping method that the README names for the server stand-in, the data source
        /// permission window's OK saves a right of its first page and one of its last, and closes.
        /// </summary>
        [Fact]
        public void ServerDataSourcePermissionWindowSavesEveryRight() => TestProgram.Invoke(() =>
        {
            Keep("rdms", new object[] { new { ID = Guid.NewGuid(), UserName = "ann", Password = "s3cret", IsAdministrator = true } });
            Keep("rdms-entries-18558", new object[0]);
            Keep("rdms-settings-18558", new object[0]);
            var previous = ConnectionManager.DataSource;
            var server = new RDMSConnectionDataSource { ID = Guid.NewGuid(), Name = "ann", Server = "http://127.0.0.1:18558", UserName = "ann", Password = "s3cret", PingOnlineMethod = PingOnlineMethod.None };
            OptionManager.Options.DataSourceList.Add(server);
            var messages = new System.Collections.Generic.List<string>();
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.MessageDialog>().Where(d => d.Visible))
                {
                    messages.Add(dialog.Text);
                    dialog.Respond(Gtk.ResponseType.Close);
                }
                return true;
            });
            try
            {
                ConnectionManager.ClearLoadedDataSource();
                ConnectionManager.DataSource = server;
                var window = new Client.Windows.DataSourcePermissionsWindow(server);
                var rights = new[] { SecurityRoleDataSourceRight.Deletion, SecurityRoleDataSourceRight.Backup };
                foreach (var right in rights)
                {
                    var editor = Field<Gtk.Stack>(window, "stack").Children.OfType<Client.Views.DataSourcesPermissions.DataSourcePermissionsView>().Select(v => v.FindPermissionEditor(right)).Single(e => e != null);
                    Field<Gtk.ComboBox>(editor, "cbSecurityRoleOverride").Active = 1;
                }
                window.Show();
                typeof(Client.Windows.DataSourcePermissionsWindow).GetMethod("OnOk", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(window, new object[] { null, EventArgs.Empty });
                Assert.False(window.Visible);
                window.Destroy();
                Assert.All(rights, r => Assert.Equal(SecurityRoleOverride.AllUsersAllowed, server.GetPermissionsProvider().GetPermissions(r).Override));
            }
            finally
            {
                GLib.Source.Remove(answer);
                ConnectionManager.DataSource = previous;
                OptionManager.Options.DataSourceList.Remove(server);
            }
            Assert.Empty(messages);
        });
    }
}
