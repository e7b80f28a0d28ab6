using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Credential entries resolved by their type's resolver, as a session that links them does;
    /// the password and SSH key generators.
    /// </summary>
    [Collection("Gtk")]
    public class CredentialTests
    {
        static CredentialTests()
        {
            Environment.SetEnvironmentVariable("PASSWORD_MANAGER_ACCESS_DIR", TestProgram.Home);
            Environment.SetEnvironmentVariable("KEEPER_STORE", Path.Combine(TestProgram.Home, "keeper.json"));
        }

        /// <summary>
        /// The local data file of a stand-in server (see Stubs.LocalData).
        /// </summary>
        private static string StubsData(string name)
        {
            var folder = Environment.GetEnvironmentVariable("STUBS_DATA_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Stubs");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name + ".json");
        }

        private static Connection Credential(CredentialResolverConnectionType type, Action<CredentialsConnection> set)
        {
            var credential = new Connection { ConnectionType = ConnectionType.Credentials, Name = type.ToString() };
            credential.Credentials.CredentialType = type;
            set(credential.Credentials);
            return credential;
        }

        /// <summary>
        /// As a session's entry resolves its linked credential: the owner's own dynamic value
        /// names the item.
        /// </summary>
        private static CredentialResolver Resolve(Connection credential, string dynamicValue = null)
        {
            var owner = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "server", CredentialConnectionID = credential.ID.ToString(), CredentialDynamicValue = dynamicValue };
            return TestProgram.Invoke(() => CredentialTypeManager.ResolveCredentials(credential, owner));
        }

        /// <summary>
        /// Answers each message or prompt the program shows, as a user would, with its OK button
        /// (a prompt's fields typed in first when a text is given), until the returned source is
        /// removed.
        /// </summary>
        private static uint AnswerDialogsWithOk(string text = null)
        {
            return TestProgram.Invoke(() => GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.Dialog>().Where(d => d.Visible))
                {
                    foreach (var entry in LayoutTests.Descendants(dialog).OfType<Gtk.Entry>().Where(e => text != null))
                    {
                        entry.Text = text;
                    }

                    var ok = LayoutTests.Descendants(dialog).OfType<Gtk.Button>().FirstOrDefault(b => b.Name == "butOk");
                    if (ok != null)
                    {
                        ok.Click();
                    }
                    else
                    {
                        dialog.Respond(Gtk.ResponseType.Ok);
                    }
                }

                return true;
            }));
        }

        private static string Run(string program, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }

        /// <summary>
        /// A user name and password credential in the data source, linked from an SSH entry: the
        /// entry prepared for its session holds those values.
        /// </summary>
        [Fact]
        public void SessionOfAnEntryGetsItsLinkedCredentialsValues() => TestProgram.Invoke(() =>
        {
            var credential = Credential(CredentialResolverConnectionType.Default, c =>
            {
                c.UserName = "alice";
                c.Domain = "lab";
                c.Password = "pa55word";
            });
            credential.ID = Guid.NewGuid();
            var entry = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.SSHShell, Name = "linked ssh", CredentialConnectionID = credential.ID.ToString() };
            ConnectionManager.DataSource.SaveConnection(credential);
            ConnectionManager.DataSource.SaveConnection(entry);
            ConnectionManager.LoadConnections(ConnectionManager.DataSource);

            var prepared = ConnectionManager.Prepare(ConnectionManager.DataSource.Engine.FindConnection(entry.ID.ToString()));

            Assert.Equal(new[] { "alice", "pa55word" }, new[] { prepared.Terminal.Username, prepared.Terminal.Password });
        });

        /// <summary>
        /// An SSH entry whose credentials come from its parent folder only gets the folder's.
        /// </summary>
        [Fact]
        public void SessionOfAnEntryInheritingFromItsParentOnlyGetsTheFoldersCredentials() => TestProgram.Invoke(() =>
        {
            var folder = TemplateManager.CreateDefaultTypeTemplate("GroupFolder", null, false, null, true);
            folder.Name = folder.Group = "inherit-folder";
            folder.CredentialConnectionID = string.Empty;
            folder.HostUserName = "carol";
            var entry = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.SSHShell, Name = "inheriting ssh", Group = "inherit-folder", CredentialConnectionID = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF", CredentialInheritedMode = CredentialInheritedMode.ParentOnly };
            ConnectionManager.DataSource.SaveConnection(folder);
            ConnectionManager.DataSource.SaveConnection(entry);
            ConnectionManager.LoadConnections(ConnectionManager.DataSource);

            Assert.Equal("carol", ConnectionManager.Prepare(ConnectionManager.DataSource.Engine.FindConnection(entry.ID.ToString())).Terminal.Username);
        });

        /// <summary>
        /// A private key credential with no override user name, linked from an SSH entry: the
        /// entry prepared for its session keeps its own user name and gets the key.
        /// </summary>
        [Fact]
        public void SessionOfAnEntryWithAPrivateKeyCredentialKeepsItsUserName() => TestProgram.Invoke(() =>
        {
            var credential = Credential(CredentialResolverConnectionType.PrivateKey, c =>
            {
                c.PrivateKeyType = PrivateKeyType.File;
                c.PrivateKeyFileName = "/tmp/key";
            });
            credential.ID = Guid.NewGuid();
            var entry = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.SSHShell, Name = "key ssh", CredentialConnectionID = credential.ID.ToString() };
            entry.Terminal.Username = "bob";
            ConnectionManager.DataSource.SaveConnection(credential);
            ConnectionManager.DataSource.SaveConnection(entry);
            ConnectionManager.LoadConnections(ConnectionManager.DataSource);

            var prepared = ConnectionManager.Prepare(ConnectionManager.DataSource.Engine.FindConnection(entry.ID.ToString()));

            Assert.Equal(new[] { "bob", "/tmp/key" }, new[] { prepared.Terminal.Username, prepared.Terminal.PrivateKeyFileName });
        });

        /// <summary>
        /// An SSH entry whose credential is picked at connection, answered on the picker's Custom
        /// page: the entry prepared for its session holds the typed values.
        /// </summary>
        [Fact]
        public void SessionOfAnEntryGetsTheCustomCredentialPickedAtConnection() => TestProgram.Invoke(() =>
        {
            var entry = new Connection { ConnectionType = ConnectionType.SSHShell, Name = "picked ssh", CredentialConnectionID = Guid.Empty.ToString(), CredentialConnectionGroup = string.Empty };
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.Dialog>().Where(d => d.Visible))
                {
                    T Field<T>(string name) => (T)dialog.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(dialog);
                    if (!(dialog is Client.Windows.Select.SelectCredentialWindow))
                    {
                        dialog.Respond(Gtk.ResponseType.Ok);
                        continue;
                    }

                    LayoutTests.Descendants(dialog).OfType<Gtk.Notebook>().First().CurrentPage = 2;
                    Field<Gtk.Entry>("txtUsername").Text = "carol";
                    Field<Gtk.Entry>("txtPassword").Text = "typed-pw";
                    Field<Gtk.Button>("butOk").Click();
                }

                return true;
            });

            var prepared = ConnectionManager.Prepare(entry);
            GLib.Source.Remove(answer);

            Assert.Equal(new[] { "carol", "typed-pw" }, new[] { prepared.Terminal.Username, prepared.Terminal.Password });
        });

        /// <summary>
        /// An SSH entry whose credential is picked at connection, saved: its password management
        /// page checks it without opening the picker, which is left to the connection.
        /// </summary>
        [Fact]
        public void SavingAnEntryWhoseCredentialIsPickedAtConnectionOpensNoPicker() => TestProgram.Invoke(() =>
        {
            var entry = new Connection { ConnectionType = ConnectionType.SSHShell, Name = "picked later", CredentialConnectionID = Guid.Empty.ToString(), CredentialConnectionGroup = string.Empty };
            var pickers = 0;
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var picker in Gtk.Window.ListToplevels().OfType<Client.Windows.Select.SelectCredentialWindow>().Where(d => d.Visible))
                {
                    pickers++;
                    picker.Respond(Gtk.ResponseType.Cancel);
                }

                return true;
            });

            var saved = new Client.Views.Connections.ConnectionPasswordManagementSettingsView(entry).Save();
            GLib.Source.Remove(answer);

            Assert.Equal((true, 0, Guid.Empty.ToString()), (saved, pickers, entry.CredentialConnectionID));
        });

        [Fact]
        public void OtpCredentialGivesTheCodeOfOathtool()
        {
            var resolver = Resolve(Credential(CredentialResolverConnectionType.OTP, c =>
            {
                c.OTPKey = "JBSWY3DPEHPK3PXP";
                c.OTPTimeStep = 30;
                c.OTPHashAlgorithm = OTPHashAlgorithm.SHA256;
                c.OTPCodeSize = OTPCodeSize.Eight_digit;
            }));

            // oathtool runs before and after the code is read, in case a time step ends between them.
            var before = Run("oathtool", "--totp=sha256 -d 8 -b JBSWY3DPEHPK3PXP");
            var code = resolver.Password;
            Assert.Contains(code, new[] { before, Run("oathtool", "--totp=sha256 -d 8 -b JBSWY3DPEHPK3PXP") });
        }

        /// <summary>
        /// A selected OTP credential offers View password and Copy password, as its code is what
        /// they show.
        /// </summary>
        [Fact]
        public void OtpCredentialOffersViewAndCopyPassword() => TestProgram.Invoke(() =>
        {
            var credential = Credential(CredentialResolverConnectionType.OTP, c => c.OTPKey = "JBSWY3DPEHPK3PXP");
            ConnectionManager.AddConnection(ConnectionManager.DataSource, credential);
            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.RefreshView(false);
            var tree = (Client.Views.Controls.ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;
            tree.SelectConnections(new[] { credential });

            var states = new ConnectionControlStates(tree);
            Assert.True(ActionStateManager.ViewPasswordState.Visible(tree, states));
            Assert.True(ActionStateManager.ClipboardPasswordState.Visible(tree, states));
        });

        /// <summary>
        /// Each copy of a password pastes once, a copy after a copy included.
        /// </summary>
        [Fact]
        public void EachSecureCopyPastesItsValue() => TestProgram.Invoke(() =>
        {
            var clipboard = Gtk.Clipboard.Get(Gdk.Atom.Intern("CLIPBOARD", false));
            foreach (var value in new[] { "first-copy", "second-copy" })
            {
                Assert.True(ClipboardManager.CopySecure(new[] { value }, true));
                Assert.Equal(value, clipboard.WaitForText());
            }
        });

        /// <summary>
        /// The item of the owner's dynamic value; an expired item cancels the connection.
        /// </summary>
        [Fact]
        public void PasswordListGivesItsItemAndRefusesAnExpiredOne()
        {
            var list = Credential(CredentialResolverConnectionType.PasswordList, c => c.PasswordList = new[]
            {
                new PasswordListItem { Id = "a", User = "admin", Domain = "lab", Password = "adminpass" },
                new PasswordListItem { Id = "b", User = "old", Password = "oldpass", Expire = true, ExpirationDateTime = DateTime.Now.AddDays(-1) }
            });

            var resolver = Resolve(list, "a");

            Assert.Equal(new[] { "admin", "lab", "adminpass" }, new[] { resolver.UserName, resolver.Domain, resolver.Password });
            var answer = AnswerDialogsWithOk();
            try
            {
                Assert.Throws<UserCancelConnectionException>(() => Resolve(list, "b"));
            }
            finally
            {
                TestProgram.Invoke(() => GLib.Source.Remove(answer));
            }
        }

        /// <summary>
        /// A password list linked with no item chosen asks with its picker: the picker lists the
        /// list's items, its OK waits for a choice, and the chosen item is given.
        /// </summary>
        [Fact]
        public void PasswordListPickerListsItsItemsAndGivesTheChosenOne()
        {
            var list = Credential(CredentialResolverConnectionType.PasswordList, c => c.PasswordList = new[]
            {
                new PasswordListItem { Id = "a", Host = "h", User = "admin", Password = "adminpass", Description = "first" },
                new PasswordListItem { Id = "b", Host = "h", User = "other", Password = "otherpass", Description = "second" }
            });
            var seen = new List<string>();
            TestProgram.Invoke(() => GLib.Timeout.Add(100, () =>
            {
                var picker = Gtk.Window.ListToplevels().OfType<Client.Windows.Select.SelectPasswordListEntryWindow>().FirstOrDefault(w => w.Visible);
                if (picker == null)
                {
                    return true;
                }

                var tree = (Gtk.TreeView)typeof(Client.Windows.Select.SelectPasswordListEntryWindow).GetField("treeView", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(picker);
                var ok = (Gtk.Button)typeof(Client.Windows.Select.SelectPasswordListEntryWindow).GetField("butOk", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(picker);
                tree.Model.Foreach((model, path, iter) =>
                {
                    seen.Add((string)model.GetValue(iter, 1));
                    return false;
                });
                tree.Selection.UnselectAll();
                seen.Add(ok.Sensitive.ToString());
                tree.Selection.SelectPath(new Gtk.TreePath("1"));
                ok.Click();
                return false;
            }));

            var resolver = Resolve(list);

            Assert.Equal(new[] { "admin", "other", "False" }, seen);
            Assert.Equal("otherpass", resolver.Password);
        }

        [Fact]
        public void KeePassResolverReadsAnArgon2Database()
        {
            var database = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "argon2.kdbx");
            var id = PasswordManagerAccess.Kdbx.Vault.Open(database, "master1").Accounts.Single(a => a.Username == "bob").Id;
            var resolver = Resolve(Credential(CredentialResolverConnectionType.KeePass, c =>
            {
                c.KeepassDatabase = database;
                c.KeePassPassword = "master1";
            }), id);

            Assert.Equal("bob", resolver.UserName);
            Assert.Equal("secretB", resolver.Password);
        }

        /// <summary>
        /// The vaults kept by the PasswordManagerAccess stand-in (here Sticky Password, through
        /// its service): the item of the owner's dynamic value; nothing with a wrong master password.
        /// </summary>
        [Fact]
        public void VaultResolverGivesItsItemAndNothingWithAWrongMasterPassword()
        {
            File.WriteAllText(Path.Combine(TestProgram.Home, "stickypassword.json"), "[{ 'Username': 'me@lab', 'Password': 'master1', 'Accounts': ["
                + "{ 'Id': 7, 'Name': 'web', 'Credentials': [{ 'Username': 'admin', 'Password': 'webpass' }, { 'Username': 'guest', 'Password': 'guestpass' }] },"
                + "{ 'Id': 8, 'Name': 'db', 'Credentials': [{ 'Username': 'dba', 'Password': 'dbpass' }] }] }]");
            Connection Sticky(string master) => Credential(CredentialResolverConnectionType.StickyPassword, c =>
            {
                c.StickyPasswordUsername = "me@lab";
                c.StickyPasswordPassword = master;
            });

            var resolver = Resolve(Sticky("master1"), "7||guest");

            Assert.Equal("guest", resolver.UserName);
            Assert.Equal("guestpass", resolver.Password);
            Assert.Null(Resolve(Sticky("wrong"), "7||guest"));
        }

        /// <summary>
        /// 1Password in web mode (as its settings page saves it): the account of the owner's
        /// dynamic value, in any vault of the signed-in user; nothing with a wrong master password.
        /// </summary>
        [Fact]
        public void OnePasswordWebResolverGivesTheAccountOfItsVaultsAndNothingWithAWrongMasterPassword()
        {
            File.WriteAllText(Path.Combine(TestProgram.Home, "onepassword.json"), "[{ 'Username': 'me@lab', 'Password': 'master1', 'AccountKey': 'A3-KEY', 'Vaults': ["
                + "{ 'Id': 'v1', 'Name': 'Private', 'Accounts': [{ 'Id': 'a1', 'Name': 'web', 'Username': 'admin', 'Password': 'webpass' }] },"
                + "{ 'Id': 'v2', 'Name': 'Shared', 'Accounts': [{ 'Id': 'b1', 'Name': 'db', 'Username': 'dba', 'Password': 'dbpass' }] }] }]");
            Connection OnePassword(string master) => Credential(CredentialResolverConnectionType.OnePassword, c =>
            {
                c.OnePasswordMode = OnePasswordModeType.Web;
                c.OnePasswordWebHostMode = OnePasswordWebHostMode.CustomWeb;
                c.OnePasswordWebUrl = "https://lab.example.test";
                c.OnePasswordUsername = "me@lab";
                c.OnePasswordDatabasePassword = master;
                c.OnePasswordSecretKey = "A3-KEY";
            });

            var resolver = Resolve(OnePassword("master1"), "b1");

            Assert.Equal(new[] { "dba", "dbpass" }, new[] { resolver.UserName, resolver.Password });
            var answer = AnswerDialogsWithOk();
            try
            {
                Assert.Null(Resolve(OnePassword("wrong"), "b1"));
            }
            finally
            {
                TestProgram.Invoke(() => GLib.Source.Remove(answer));
            }
        }

        /// <summary>
        /// A Password Safe database made by pwsafe (safe combination "safe-combo1"; Lab\lab:
        /// ci-session, Lab.Db\db: dba): with a wrong combination the database reads empty and no
        /// entry is found; once the right one is typed, the entry of the owner's dynamic value.
        /// </summary>
        [Fact]
        public void PasswordSafeResolverReadsTheEntryOfAPwsafeDatabase()
        {
            var database = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "lab.psafe3");
            Connection PasswordSafe() => Credential(CredentialResolverConnectionType.PasswordSafe, c => c.PasswordSafeDatabase = database);
            var answer = AnswerDialogsWithOk("wrong");
            try
            {
                Assert.Null(Resolve(PasswordSafe(), "0"));
                TestProgram.Invoke(() => GLib.Source.Remove(answer));
                answer = AnswerDialogsWithOk("safe-combo1");
                var uuid = TestProgram.Invoke(() => new PasswordSafeReader(database).GetEntries().Single(e => e.Value == "Lab\\Db\\db").Key);
                var resolver = Resolve(PasswordSafe(), uuid);

                Assert.Equal(new[] { "dba", "dbpass-9" }, new[] { resolver.UserName, resolver.Password });
            }
            finally
            {
                TestProgram.Invoke(() => GLib.Source.Remove(answer));
            }
        }

        /// <summary>
        /// A Passwordstate credential whose list and password are still to be picked, resolved
        /// unattended (as a credential entry's host values are read): no picker opens and nothing
        /// resolves; resolved as for a session, the list picker opens, and cancelled, ends it.
        /// </summary>
        [Fact]
        public void PasswordstateResolverOpensNoPickerWhenResolvedUnattended() => TestProgram.Invoke(() =>
        {
            var credential = Credential(CredentialResolverConnectionType.Passwordstate, c =>
            {
                c.PasswordstateWebUrl = "http://127.0.0.1:1";
                c.PasswordstateAPIKey = "key";
                c.PasswordstatePasswordListID = -1;
                c.PasswordstatePasswordID = -1;
            });
            var owner = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "server", CredentialConnectionID = credential.ID.ToString() };
            var shown = new List<string>();
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.Dialog>().Where(d => d.Visible))
                {
                    shown.Add(dialog.GetType().Name);
                    dialog.Respond(Gtk.ResponseType.Cancel);
                }
                return true;
            });
            try
            {
                Assert.Null(CredentialTypeManager.ResolveCredentials(credential, owner, CredentialRepositoryDestination.Connection, CredentialResolveMode.Unattended));
                Assert.Empty(shown);
                // At a session's resolve, a cancelled list picker ends it without the password's.
                Assert.Null(CredentialTypeManager.ResolveCredentials(credential, owner));
            }
            finally
            {
                GLib.Source.Remove(answer);
            }

            Assert.Equal(new[] { "SelectPasswordstatePasswordListEntryWindow" }, shown);
        });

        /// <summary>
        /// Secret Server over its web service (its stand-in on loopback), signed in with the account
        /// given at its prompt: the secret that the entry's name filter finds gives its user name and
        /// password; a wrong password is refused at each of the three sign-ins, and nothing resolves.
        /// </summary>
        [Fact]
        public void SecretServerResolverSignsInAndGivesTheSecretOfItsName()
        {
            File.WriteAllText(StubsData("secretserver"), "[{ 'Username': 'me@lab', 'Password': 'ss-pass1', 'Secrets': ["
                + "{ 'Id': 11, 'Name': 'lab shell', 'Items': [{ 'FieldName': 'Username', 'Value': 'admin' }, { 'FieldName': 'Password', 'Value': 'webpass', 'IsPassword': true }] },"
                + "{ 'Id': 12, 'Name': 'db admin', 'Items': [{ 'FieldName': 'Username', 'Value': 'dba' }, { 'FieldName': 'Password', 'Value': 'dbpass', 'IsPassword': true }] }] }]");
            var url = Stubs.SecretServer.SecretServerService.Start(0);
            Connection SecretServer(string user, string password)
            {
                var credential = Credential(CredentialResolverConnectionType.SecretServer, c =>
                {
                    c.SecretServerWebUrl = url;
                    c.SecretServerUsername = user;
                    c.SecretServerFilter = "db admin";
                });
                PasswordSecretServerResolver.AddDatabase(credential.Credentials, new SecretServerCredential(string.Empty, string.Empty, user, password, string.Empty));
                return credential;
            }

            var resolver = Resolve(SecretServer("me@lab", "ss-pass1"));

            Assert.Equal(new[] { "dba", "dbpass" }, new[] { resolver.UserName, resolver.Password });
            var answer = AnswerDialogsWithOk();
            try
            {
                Assert.Null(Resolve(SecretServer("other@lab", "wrong")));
            }
            finally
            {
                TestProgram.Invoke(() => GLib.Source.Remove(answer));
            }
        }

        /// <summary>
        /// Password Manager Pro over its REST API (its stand-in on loopback), with the auth token
        /// that the user's account settings hold for this workstation: the account of the owner's
        /// dynamic value ("resource.account"); a token that the server does not know gives nothing.
        /// </summary>
        [Fact]
        public void PMProResolverGivesTheAccountOfItsResource()
        {
            File.WriteAllText(StubsData("pmpro"), "[{ 'Token': 'tok-1', 'Resources': [{ 'ResourceID': '1', 'ResourceName': 'lab', 'Accounts': ["
                + "{ 'AccountID': '11', 'AccountName': 'admin', 'Password': 'webpass' }, { 'AccountID': '12', 'AccountName': 'dba', 'Password': 'dbpass' }] }] }]");
            var url = Stubs.PMPro.PMProService.Start(0);
            Connection PMPro(string token)
            {
                TestProgram.Invoke(() => Daldevel.RemoteDesktopManager.Kernel.Kernel.DataSourceService.UserSettings.PMProTokenList.Add(new PMProToken { Token = token, UserName = token, Workstation = Environment.MachineName }));
                return Credential(CredentialResolverConnectionType.PMPro, c =>
                {
                    c.PMProWebUrl = url;
                    c.PMProAuthToken = token;
                });
            }

            var answer = AnswerDialogsWithOk();
            try
            {
                var resolver = Resolve(PMPro("tok-1"), "1.12");

                Assert.Equal(new[] { "dba", "dbpass" }, new[] { resolver.UserName, resolver.Password });
                Assert.Null(Resolve(PMPro("tok-old"), "1.12"));
            }
            finally
            {
                TestProgram.Invoke(() => GLib.Source.Remove(answer));
                TestProgram.Invoke(() => Daldevel.RemoteDesktopManager.Kernel.Kernel.DataSourceService.UserSettings.PMProTokenList.Clear());
            }
        }

        /// <summary>
        /// The password server (its stand-in keeps the entries of the server at the data source's
        /// port): the user name and password entry that a signed-in user saved there is what a DPS
        /// credential naming it resolves to; with a wrong password the sign-in is refused and the
        /// session is cancelled.
        /// </summary>
        [Fact]
        public void DPSResolverGivesTheServersCredentialEntryAndNothingWithAWrongPassword()
        {
            File.WriteAllText(StubsData("rdms"), "[{ 'UserName': 'ann', 'Password': 's3cret' }]");
            File.Delete(StubsData("rdms-entries-18556"));
            var item = Credential(CredentialResolverConnectionType.Default, c =>
            {
                c.UserName = "dba";
                c.Password = "dbpass";
            });
            TestProgram.Invoke(() =>
            {
                var server = new Daldevel.RemoteDesktopManager.Business.DataSources.RDMSConnectionDataSource { Server = "http://127.0.0.1:18556", UserName = "ann", Password = "s3cret" };
                server.Login(true);
                server.SaveConnection(item);
            });
            Connection DPS(string password) => Credential(CredentialResolverConnectionType.DPS, c =>
            {
                c.DPSServer = "http://127.0.0.1:18556";
                c.DPSUsername = "ann";
                c.DPSPassword = password;
                c.DPSRepositoryID = Guid.Empty.ToString();
                c.DPSCredentialId = item.ID.ToString();
            });

            var resolver = Resolve(DPS("s3cret"));

            Assert.Equal(new[] { "dba", "dbpass" }, new[] { resolver.UserName, resolver.Password });
            var answer = AnswerDialogsWithOk();
            try
            {
                Assert.Throws<UserCancelConnectionException>(() => Resolve(DPS("wrong")));
            }
            finally
            {
                TestProgram.Invoke(() => GLib.Source.Remove(answer));
            }
        }

        [Fact]
        public void KeeperResolverGivesTheRecordOfItsVault()
        {
            File.WriteAllText(Path.Combine(TestProgram.Home, "keeper.json"), "[{ 'Username': 'me@lab', 'Password': 'master1', 'Records': ["
                + "{ 'Uid': 'r1', 'Title': 'web', 'Login': 'admin', 'Password': 'webpass' }, { 'Uid': 'r2', 'Title': 'db', 'Login': 'dba', 'Password': 'dbpass' }] }]");

            var resolver = Resolve(Credential(CredentialResolverConnectionType.KeeperEnterprise, c =>
            {
                c.KeeperUsername = "me@lab";
                c.KeeperPassword = "master1";
            }), "r2");

            Assert.Equal("dba", resolver.UserName);
            Assert.Equal("dbpass", resolver.Password);
        }

        /// <summary>
        /// The free edition stops the CyberArk AIM resolver at its licence check (its message
        /// answered); behind it, the AIM service registered for it asks the web service of the
        /// entry's settings (here on loopback) for the account, after the reason prompt.
        /// </summary>
        [Fact]
        public void CyberArkAimResolverIsRefusedByTheLicenceAndItsServiceReadsTheAccount()
        {
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18722/");
            listener.Start();
            string query = null;
            listener.BeginGetContext(result =>
            {
                var context = listener.EndGetContext(result);
                query = context.Request.Url.Query;
                var body = System.Text.Encoding.UTF8.GetBytes("{ \"UserName\": \"svc-web\", \"Content\": \"aimpass\" }");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);
            var answer = AnswerDialogsWithOk();
            try
            {
                var credential = Credential(CredentialResolverConnectionType.CyberArkAim, c =>
                {
                    c.CyberArkAimUrl = "http://127.0.0.1:18722";
                    c.CyberArkAimApplicationId = "app1";
                    c.CyberArkAimSafeName = "safe1";
                    c.CyberArkAimObject = "web account";
                });
                Assert.Null(Resolve(credential));

                var account = TestProgram.Invoke(() => Daldevel.RemoteDesktopManager.Kernel.Kernel.CyberArkAimService.GetPassword(new CyberArkAimParameter
                {
                    AimUrl = credential.Credentials.CyberArkAimUrl, AppID = "app1", Safe = "safe1", Object = "web account"
                }));

                Assert.Equal("?AppID=app1&Safe=safe1&Folder=Root&Object=web%20account", query);
                Assert.Equal("svc-web", account.Username);
                Assert.Equal("aimpass", account.Password);
            }
            finally
            {
                TestProgram.Invoke(() => GLib.Source.Remove(answer));
                listener.Stop();
            }
        }

        /// <summary>
        /// The dashboard's password ages link opens the report of this id: one row an entry with
        /// a password, with its strength.
        /// </summary>
        [Fact]
        public void PasswordAnalyzerReportListsTheEntriesWithPasswords() => TestProgram.Invoke(() =>
        {
            var entry = new Connection { ID = Guid.NewGuid(), Name = "analyzed-web", ConnectionType = ConnectionType.SSHShell };
            entry.HostPassword = "password";
            ConnectionManager.DataSource.SaveConnection(entry);
            ConnectionManager.LoadConnections(ConnectionManager.DataSource);
            var report = ReportManager.GetReportDescriptor(new Guid(PasswordAnalyzerReportDescriptor.REPORT_ID));

            Assert.True(report.Execute());
            var content = report.Refresh(new ReportParameterInfo()).Content;
            Assert.Contains("analyzed-web", content);
            Assert.Contains(PasswordStrengthManager.GetQualityText(PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod("password")), content);
        });

        /// <summary>
        /// Rekeying my personal credentials from the application's old key (as turning the
        /// application password off does) keeps a file that key did not seal, with its user name.
        /// </summary>
        [Fact]
        public void RekeyingKeepsMyPersonalCredentialsTheOldKeyDidNotSeal() => TestProgram.Invoke(() =>
        {
            var credentials = TemplateManager.CreateMyPersonalCredentials();
            credentials.Credentials.UserName = "personal-user";
            TemplateManager.SaveMyPersonalCredentialTypeTemplate(credentials);
            try
            {
                TemplateManager.RekeyMyPersonnalFiles(new byte[32], null);
                Assert.Equal("personal-user", TemplateManager.CreateMyPersonalCredentials().Credentials.UserName);
            }
            finally
            {
                File.Delete(Path.Combine(FileManager.LocalApplicationDirectory, "Credentials.rdt"));
            }
        });

        /// <summary>
        /// A key from the SSH key generator (OpenSSH form, with a passphrase) in a private key
        /// credential: resolved onto an SSH entry, it signs that entry's user in to the local sshd.
        /// </summary>
        [Fact]
        public void PrivateKeyCredentialSignsTheSshEntryIn()
        {
            var user = Environment.GetEnvironmentVariable("TEST_SESSION_USER");
            var generator = new KeyConverter();
            generator.Generate(SshKeyType.ED25519, 0);
            generator.MakeOpenSshText(SecretStringUtils.FromString("k3y"), 16);
            var key = generator.GetKeyText();
            generator.MakePublicText();
            var sshFolder = Path.Combine("/home", user, ".ssh");
            Directory.CreateDirectory(sshFolder);
            File.WriteAllText(Path.Combine(sshFolder, "authorized_keys"), generator.GetKeyText() + "\n");
            Run("chown", "-R " + user + " " + sshFolder);
            var owner = new Connection { ConnectionType = ConnectionType.SSHShell, Name = "ssh server" };
            var credential = Credential(CredentialResolverConnectionType.PrivateKey, c =>
            {
                c.PrivateKeyType = PrivateKeyType.Data;
                c.PrivateKeyData = key;
                c.PrivateKeyPassPhrase = "k3y";
            });

            Assert.NotNull(TestProgram.Invoke(() => CredentialTypeManager.ResolveCredentials(credential, owner)));
            var client = new SftpClient
            {
                Host = Environment.GetEnvironmentVariable("TEST_SSH_HOST"),
                Port = int.Parse(Environment.GetEnvironmentVariable("TEST_SSH_PORT")),
                User = user,
                SshKeyData = owner.Terminal.PrivateKeyData,
                SshKeyPassword = SecretStringUtils.FromString(owner.Terminal.PrivateKeyPassPhrase)
            };
            client.SshServerAuthentication += (sender, code, fingerprint) => SshServerAuthenticationResponse.AcceptOnce;
            Assert.Equal(CompletionCode.Success, client.Connect());
            client.Disconnect();
        }

        [Fact]
        public void PasswordGeneratorKeepsEachModesSettings()
        {
            var advanced = PasswordGeneratorHelper.Generate(new PasswordConfiguration
            {
                Mode = PasswordGeneratorMode.Advanced, Length = 40, IncludeLowerCase = true, IncludeSpecialChar = true, SpecialCharMin = 10,
                XmlCompliant = true, CustomExcludeCharacters = "a"
            });
            var pattern = PasswordGeneratorHelper.Generate(new PasswordConfiguration { Mode = PasswordGeneratorMode.Pattern, Pattern = @"uu-ddd\d" });
            var pronounceable = PasswordGeneratorHelper.Generate(new PasswordConfiguration { Mode = PasswordGeneratorMode.Pronounceable, Length = 15 });
            var readable = PasswordGeneratorHelper.Generate(new PasswordConfiguration { Mode = PasswordGeneratorMode.Readable, Syllables = 3, MorePronounceable = true, Numerics = 2, Symbols = 1 });

            Assert.Equal(40, advanced.Length);
            Assert.DoesNotContain(advanced, c => "a&<>'\"".IndexOf(c) >= 0);
            Assert.Matches(@"^[A-Z]{2}-[0-9]{3}d$", pattern);
            Assert.Equal(15, pronounceable.Length);
            Assert.Matches(@"^([A-Z][a-z]){3}[0-9]{2}[^A-Za-z0-9]$", readable);
        }

        [Fact]
        public void PasswordGeneratorShowsTheStrengthOfStrongPasswords() => TestProgram.Invoke(() =>
        {
            var window = new Client.Windows.PasswordGenerator.PasswordGeneratorWindow(false, null);
            var strength = (Client.Views.Controls.PasswordStrengthEntry)typeof(Client.Windows.PasswordGenerator.PasswordGeneratorWindow).GetField("passwordStrengthEntry", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
            foreach (var password in new[] { "kT9#vQ2!mZ7$pL4@wX8&nB3%r", "Qw7!zR2@eT9#yU4$iO6%pA1^s" })
            {
                strength.SetPasswordStrength(password);
                Assert.Equal("Perfect", strength.Text);
            }
            window.Destroy();
        });

        /// <summary>
        /// A web entry's OTP settings give back the OTP credential entry that they were opened
        /// with, so saving them keeps the link.
        /// </summary>
        [Fact]
        public void OtpSettingsKeepTheLinkedCredential() => TestProgram.Invoke(() =>
        {
            var credential = new Connection { ConnectionType = ConnectionType.CredentialReference, Name = "otp-link" };
            credential.Credentials.CredentialType = CredentialResolverConnectionType.OTP;
            ConnectionManager.DataSource.SaveConnection(credential);
            ConnectionManager.LoadConnections(ConnectionManager.DataSource);
            var window = new Client.Windows.OTPSettingsWindow(false) { OTPCredentialId = credential.ID.ToString(), AllowSelectCredential = true };
            try
            {
                Assert.Equal(credential.ID.ToString(), window.OTPCredentialId);
            }
            finally
            {
                window.Destroy();
            }
        });

        /// <summary>
        /// The OTP settings of an entry in the private vault offer the private vault's credentials
        /// as their source.
        /// </summary>
        [Fact]
        public void OtpSettingsOfAPrivateEntryOfferThePrivateVaultsCredentials() => TestProgram.Invoke(() =>
        {
            var dataSource = ConnectionManager.DataSource;
            var (type, file) = (dataSource.PrivateVaultConnectionType, dataSource.PrivateVaultFileName);
            dataSource.PrivateVaultConnectionType = PrivateVaultConnectionType.File;
            dataSource.PrivateVaultFileName = "/tmp/private-vault.rdm";
            var window = new Client.Windows.OTPSettingsWindow(false, false, true);
            try
            {
                var offered = new List<OTPCredentialSourceMode>();
                var store = (Gtk.ListStore)window.GetType().GetField("storeSource", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
                store.Foreach((model, path, iter) => { offered.Add((OTPCredentialSourceMode)model.GetValue(iter, 1)); return false; });
                Assert.Contains(OTPCredentialSourceMode.PrivateVault, offered);
            }
            finally
            {
                window.Destroy();
                (dataSource.PrivateVaultConnectionType, dataSource.PrivateVaultFileName) = (type, file);
            }
        });

        /// <summary>
        /// Browse on a key vault credential opens the secret picker on the entry's vault (here a
        /// loopback address where nothing listens), not a message that the URL is missing.
        /// </summary>
        [Fact]
        public void AzureKeyVaultBrowseOpensTheSecretPickerOfTheEntrysVault() => TestProgram.Invoke(() =>
        {
            var credential = Credential(CredentialResolverConnectionType.AzureKeyVault, c =>
            {
                c.AzureKeyVaultURL = "https://127.0.0.1:1";
                c.AzureKeyVaultClientID = "client";
                c.AzureKeyVaultClientSecret = "secret";
            });
            var view = new Client.Views.Connections.CredentialSettings.AzureKeyVaultCredentialSettingsView(credential);
            var shown = new List<string>();
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.Dialog>().Where(d => d.Visible))
                {
                    shown.Add(dialog is Gtk.MessageDialog message ? message.Text : dialog.GetType().Name);
                    dialog.Respond(Gtk.ResponseType.Cancel);
                }
                return true;
            });
            try
            {
                view.GetType().GetMethod("OnBrowseSecret", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(view, new object[] { null, EventArgs.Empty });
            }
            finally
            {
                GLib.Source.Remove(answer);
            }

            Assert.Equal(new[] { "SelectAzureKeyVaultEntryWindow" }, shown);
        });

        /// <summary>
        /// The URL typed in the portal credential's Url host mode is saved where its reader takes
        /// it, and the page opened again shows it.
        /// </summary>
        [Fact]
        public void PassPortalUrlModeKeepsTheTypedUrl() => TestProgram.Invoke(() =>
        {
            var credential = Credential(CredentialResolverConnectionType.PassPortal, c =>
            {
                c.PassPortalHostMode = PassPortalHostMode.Url;
                c.PassPortalPassword = "pp-pass";
                c.PassPortalOrganizationPassphrase = "phrase";
                c.PassPortalPasswordUserName = "administrator";
            });
            var view = new Client.Views.Connections.CredentialSettings.PassPortalCredentialSettingsView(credential);
            Field<Gtk.Entry>(view, "txtUrl").Text = "https://portal.example.test";

            Assert.True(view.Save());
            Assert.Equal("https://portal.example.test", credential.Credentials.PassPortalEndPoint);
            Assert.Equal("https://portal.example.test", Field<Gtk.Entry>(new Client.Views.Connections.CredentialSettings.PassPortalCredentialSettingsView(credential), "txtUrl").Text);
        });

        private static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner);

        /// <summary>
        /// The PMPro account editor opened with no account (Edit with none chosen) gives back the
        /// values typed in on OK.
        /// </summary>
        [Fact]
        public void PMProAccountEditorWithoutAnAccountGivesBackTheTypedValues() => TestProgram.Invoke(() =>
        {
            var window = new Client.Windows.PMPro.PMProAccountEditorWindow(new PMProToken[0], null, false);
            try
            {
                Field<Gtk.Entry>(window, "txtUsername").Text = "ann";
                Field<Gtk.Entry>(window, "txtWorkstation").Text = "ws1";
                Field<Client.Views.Controls.PasswordEntry>(window, "txtToken").Password = "t1";
                window.GetType().GetMethod("OnOk", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(window, new object[] { null, EventArgs.Empty });
                Assert.Equal(new[] { "ann", "ws1", "t1" }, new[] { window.PMProToken.UserName, window.PMProToken.Workstation, window.PMProToken.Token });
            }
            finally
            {
                window.Destroy();
            }
        });

        /// <summary>
        /// The hardware key window opened to set a pre-configured key shows its Save button.
        /// </summary>
        [Fact]
        public void YubikeyWindowForAPreConfiguredKeyOffersSave() => TestProgram.Invoke(() =>
        {
            var window = new Client.Windows.TwoFactorAuthentication.YubikeyFactorWindow();
            try
            {
                Assert.True(Field<Gtk.Button>(window, "butSave").Visible);
            }
            finally
            {
                window.Destroy();
            }
        });

        /// <summary>
        /// Each key type in the OpenSSH form with a passphrase (and its rounds): ssh-keygen reads
        /// it back; the generator reads it back, not with a wrong passphrase.
        /// </summary>
        [Fact]
        public void SshKeyGeneratorWritesOpenSshKeysThatSshKeygenReads()
        {
            foreach (SshKeyType type in Enum.GetValues(typeof(SshKeyType)))
            {
                var generator = new KeyConverter();
                Assert.Equal(CompletionCode.Success, generator.Generate(type, 2048));
                generator.SetCommentText("me@lab");
                Assert.Equal(CompletionCode.Success, generator.MakeOpenSshText(SecretStringUtils.FromString("s3cret"), 8));
                var key = generator.GetKeyText();
                generator.MakePublicText();
                var file = Path.Combine(TestProgram.Home, "id_" + type);
                File.WriteAllText(file, key);
                Run("chmod", "600 " + file);

                Assert.Equal(string.Join(" ", generator.GetKeyText().Split(' ').Take(2)), string.Join(" ", Run("ssh-keygen", "-y -P s3cret -f " + file).Split(' ').Take(2)));
                Assert.Equal(CompletionCode.Success, new KeyConverter().Set(key, SecretStringUtils.FromString("s3cret")));
                Assert.Equal(CompletionCode.ErrorWrongPassphrase, new KeyConverter().Set(key, SecretStringUtils.FromString("wrong")));
            }
        }
    }
}
