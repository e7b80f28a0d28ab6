using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The data sources: SQLite and XML files, MySQL/MariaDB against the server that .ci/run
    /// starts (MYSQL_HOST, MYSQL_PORT, MYSQL_USER, MYSQL_PASSWORD), SQL Server's creation script.
    /// </summary>
    [Collection("Gtk")]
    public class DataSourceTests
    {
        private static Connection NewEntry(string name)
        {
            return new Connection { ID = Guid.NewGuid(), Name = name, ConnectionType = ConnectionType.SSHShell };
        }

        private static MySQLConnectionDataSource NewMySQL(string database, string password = null)
        {
            return new MariaDBConnectionDataSource
            {
                Host = Environment.GetEnvironmentVariable("MYSQL_HOST") ?? "127.0.0.1",
                Port = int.Parse(Environment.GetEnvironmentVariable("MYSQL_PORT") ?? "3306"),
                User = Environment.GetEnvironmentVariable("MYSQL_USER"),
                Password = password ?? Environment.GetEnvironmentVariable("MYSQL_PASSWORD"),
                Database = database
            };
        }

        /// <summary>
        /// As the data source view creates a schema: the database, then the creation script in it.
        /// </summary>
        private static MySQLConnectionDataSource NewMySQLSchema()
        {
            var database = "rdm" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var server = NewMySQL(string.Empty);
            Assert.Equal(string.Empty, server.TestConnection());

            MySQLHelper.CreateSchema(database, server.MySqlConnectionString);
            var dataSource = NewMySQL(database);
            MySQLHelper.ExecuteNonQuery(dataSource.Upgrader.DBScriptInit, dataSource.MySqlConnectionString);
            Assert.Equal(string.Empty, MySQLHelper.TestSchemaConnection(dataSource));
            Assert.True(dataSource.Upgrader.Upgrade(true));
            return dataSource;
        }

        [Fact]
        public void MySQLSchemaIsCreatedAndEntriesAreReadBack() => TestProgram.Invoke(() =>
        {
            var dataSource = NewMySQLSchema();
            var database = dataSource.Database;

            dataSource.SaveConnection(NewEntry("first"));
            dataSource.SaveConnection(NewEntry("second"));

            var names = NewMySQL(database).GetConnections().Select(c => c.Name).ToArray();
            Assert.Contains("first", names);
            Assert.Contains("second", names);

            // The settings page's values (its time zone among them) are stored and read back.
            var settings = dataSource.GetDataSourceSettings();
            settings.SystemMessage = "read me";
            dataSource.SaveDataSourceSettings(settings);
            var saved = NewMySQL(database).GetDataSourceSettings();
            Assert.Equal(new[] { "read me", TimeZoneInfo.Local.Id }, new[] { saved.SystemMessage, saved.SelectedTimeZone.Id });
        });

        /// <summary>
        /// The private vault page of a data source settings window that is not the current one
        /// stores its boxes in the data source it edits.
        /// </summary>
        [Fact]
        public void PrivateVaultSettingsPageSavesTheDataSourceItEdits() => TestProgram.Invoke(() =>
        {
            var dataSource = NewMySQLSchema();
            var logs = !dataSource.GetDataSourceSettings().IncludePrivateVaultLogs;
            var page = new Client.Views.DataSourceSettings.GeneralDataSourceSettings.PrivateVaultDataSourceSettingsView(dataSource);
            ((Gtk.CheckButton)page.GetType().GetField("chkIncludePrivateVaultLogs", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(page)).Active = logs;
            Assert.True(page.Save());

            Assert.Equal(logs, NewMySQL(dataSource.Database).GetDataSourceSettings().IncludePrivateVaultLogs);
        });

        /// <summary>
        /// The permissions page saved as it opens keeps each right at its default (Inherit, the
        /// first row), and the offline mode reads with one name.
        /// </summary>
        [Fact]
        public void DataSourcePermissionsAndOfflineModeKeepTheirDefaults() => TestProgram.Invoke(() =>
        {
            var dataSource = NewMySQLSchema();
            Assert.True(new Client.Views.Connections.PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.Deletion).Save());

            var saved = NewMySQL(dataSource.Database).GetPermissionsProvider().GetPermissions(SecurityRoleDataSourceRight.Deletion);
            Assert.Equal(SecurityRoleOverride.Inherit, saved.Override);
            Assert.DoesNotContain(",", LocalizationManager.GetEnumText(dataSource.GetDataSourceSettings().OfflineMode));
        });

        [Fact]
        public void DataSourceVariableIsResolvedWhenTheEntryIsPrepared() => TestProgram.Invoke(() =>
        {
            // Set in the data source settings (their custom variables page), used in an entry's host.
            var dataSource = NewMySQLSchema();
            var settings = dataSource.GetDataSourceSettings();
            settings.DataSourceVariables = new[] { new DataSourceVariable { Name = "$CI_HOST$", Value = "127.0.0.1" } };
            dataSource.SaveDataSourceSettings(settings);
            var entry = NewEntry("variables");
            entry.Terminal.Host = "$CI_HOST$";

            var previous = ConnectionManager.DataSource;
            ConnectionManager.ClearLoadedDataSource();
            ConnectionManager.DataSource = dataSource;
            try
            {
                Assert.Equal("127.0.0.1", ConnectionManager.Prepare(new[] { entry }, false, false, false, false).Single().Terminal.Host);
            }
            finally
            {
                ConnectionManager.DataSource = previous;
            }
        });

        /// <summary>
        /// The custom variables page's dialog: OK waits for a name, then answers with the name
        /// wrapped as $NAME$.
        /// </summary>
        [Fact]
        public void DataSourceVariableDialogAcceptsANamedVariable() => TestProgram.Invoke(() =>
        {
            var window = new Client.Windows.EditDataSourceVariablesWindow(new[] { new DataSourceVariable { Name = "$CI_USER$", Value = "ci-session" } });
            T Field<T>(string name) => (T)window.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
            var response = Gtk.ResponseType.None;
            window.Response += (sender, args) => response = args.ResponseId;
            try
            {
                window.Show();
                Field<Gtk.Entry>("txtValue").Text = "127.0.0.1";
                Assert.False(Field<Gtk.Button>("butOk").Sensitive);
                Field<Gtk.Entry>("txtName").Text = "CI_HOST";
                Field<Gtk.Button>("butOk").Click();

                Assert.Equal(Gtk.ResponseType.Ok, response);
                Assert.Equal("$CI_HOST$", window.DataSourceVariable.Name);
            }
            finally
            {
                window.Hide();
                window.Destroy();
            }
        });

        [Fact]
        public void AdvancedSettingKeepsTheEqualsSignsInItsValue() => TestProgram.Invoke(() =>
        {
            // As the MySQL view's Advanced button opens the dialog on the stored parameters and
            // reads them back on OK.
            var window = new Client.Windows.DatabaseAdvancedSettingsWindow(new[] { "SslMode", "CertificatePassword" })
            {
                AdvancedSettings = "SslMode=Required\nCertificatePassword=pa=ss\n"
            };
            try
            {
                Assert.Equal("SslMode=Required" + Environment.NewLine + "CertificatePassword=pa=ss" + Environment.NewLine, window.AdvancedSettings);
            }
            finally
            {
                window.Destroy();
            }
        });

        [Fact]
        public void ChangedMasterKeyIsNotSavedUntilTypedAgain() => TestProgram.Invoke(() =>
        {
            var window = new Client.Windows.ChangeMasterKeyWindow();
            T Field<T>(string name) => (T)window.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
            try
            {
                Field<Gtk.Entry>("txtMasterKey").Text = "first key";
                Field<Gtk.Entry>("txtReEnteredMasterKey").Text = "first key";
                Assert.True(Field<Gtk.Button>("btnSave").Sensitive);

                Field<Gtk.Entry>("txtMasterKey").Text = "first kez";
                Assert.False(Field<Gtk.Button>("btnSave").Sensitive);
            }
            finally
            {
                window.Destroy();
            }
        });

        /// <summary>
        /// The cache ID that opening the data source compares is read from MySQL's CHAR(36) column.
        /// </summary>
        [Fact]
        public void MySQLConnectionCacheIDIsRead() => TestProgram.Invoke(() =>
        {
            Assert.True(Guid.TryParse(NewMySQLSchema().GetConnectionCacheID(), out _));
        });

        /// <summary>
        /// Refresh shows an entry that another client saved into the data source since the load.
        /// </summary>
        [Fact]
        public void RefreshShowsAnEntrySavedByAnotherClient() => TestProgram.Invoke(() =>
        {
            var entry = NewEntry("saved-elsewhere");
            ConnectionManager.DataSource.SaveConnection(entry);

            ActionManager.RefreshConnections(false, false, true);

            var tree = (Client.Views.Controls.ConnectionTreeView)UIManager.FrmMain.TreeSource;
            Assert.False(tree.FindItem(entry.ID, entry.GroupMain).Equals(Gtk.TreeIter.Zero));
        });

        /// <summary>
        /// A folder renamed in the tree takes the new name in its own entry too, which its editor
        /// shows and saves the path from.
        /// </summary>
        [Fact]
        public void RenamedFolderTakesItsNewName() => TestProgram.Invoke(() =>
        {
            var old = "folder-" + Guid.NewGuid().ToString("N");
            var folder = new Connection { ID = Guid.NewGuid(), Name = old, Group = old, ConnectionType = ConnectionType.Group };
            ConnectionManager.DataSource.SaveConnection(folder);
            ActionManager.RefreshConnections(false, false, true);

            ActionManager.RenameGroup(old, "renamed-" + old, Guid.Empty);

            var saved = ConnectionManager.DataSource.GetConnections().Single(c => c.ID == folder.ID);
            Assert.Equal(new[] { "renamed-" + old, "renamed-" + old }, new[] { saved.Name, saved.Group });
        });

        /// <summary>
        /// A nested folder renamed in the tree stays under its parent folder, with what it holds.
        /// </summary>
        [Fact]
        public void NestedFolderRenamedInTheTreeStaysUnderItsParent() => TestProgram.Invoke(() =>
        {
            var folder = new Connection { ID = Guid.NewGuid(), Name = "tree-sub", Group = @"tree-top\tree-sub", ConnectionType = ConnectionType.Group };
            var entry = NewEntry("tree-held");
            entry.Group = folder.Group;
            ConnectionManager.DataSource.SaveConnection(folder);
            ConnectionManager.DataSource.SaveConnection(entry);
            ActionManager.RefreshConnections(false, false, true);
            var tree = (Client.Views.Controls.ConnectionTreeView)UIManager.FrmMain.TreeSource;
            tree.SelectConnections(new[] { folder }, true);

            tree.BeginRename();
            var name = new Gtk.Entry { Text = "tree-sub-r" };
            tree.GetType().GetMethod("OnEditingDone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(tree, new object[] { name, EventArgs.Empty });

            Assert.Equal(@"tree-top\tree-sub-r", ConnectionManager.DataSource.GetConnections().Single(c => c.ID == entry.ID).Group);
        });

        [Fact]
        public void MariaDBDataSourceIsExportedAndImportedBack() => TestProgram.Invoke(() =>
        {
            // As the data sources window's Export and Import do.
            var file = Path.Combine(TestProgram.Home, Guid.NewGuid().ToString("N") + ".rdd");
            var dataSource = NewMySQL("exported");
            ImportExportManager.ExportDataSource(file, dataSource.Clone());

            var imported = Assert.IsType<MariaDBConnectionDataSource>(Assert.Single(ImportExportManager.ImportDataSource(file)));
            Assert.Equal(new object[] { dataSource.Host, dataSource.Port, dataSource.User, dataSource.Password, "exported" }, new object[] { imported.Host, imported.Port, imported.User, imported.Password, imported.Database });
        });

        [Fact]
        public void MySQLWrongPasswordIsReported()
        {
            Assert.Contains("Access denied", NewMySQL(string.Empty, "wrong-password").TestConnection());
        }

        [Fact]
        public void SQLiteNewFileKeepsItsEntries() => TestProgram.Invoke(() =>
        {
            var file = Path.Combine(TestProgram.Home, Guid.NewGuid().ToString("N") + ".db");
            var dataSource = new SQLiteConnectionDataSource { Database = file };
            Assert.True(dataSource.Initialize());
            dataSource.SaveConnection(NewEntry("one"));
            dataSource.SaveConnection(NewEntry("two"));

            var names = new SQLiteConnectionDataSource { Database = file }.GetConnections().Select(c => c.Name).ToArray();
            Assert.Contains("one", names);
            Assert.Contains("two", names);
        });

        /// <summary>
        /// Manage file on a data source whose file is not made yet: the dialog shows its header and
        /// runs its repair on showing, and neither that nor Analyse leaves an empty file, so the
        /// first load still creates the database.
        /// </summary>
        [Fact]
        public void SQLiteAnalysisBeforeTheFirstLoadLeavesTheFileToBeCreated() => TestProgram.Invoke(() =>
        {
            var file = Path.Combine(TestProgram.Home, Guid.NewGuid().ToString("N") + ".db");
            var dataSource = new SQLiteConnectionDataSource { Database = file };
            var window = new Client.Windows.DiagnoseSQLiteOfflineCacheWindow { DataSource = dataSource };
            T Field<T>(string name) => (T)window.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
            window.Show();
            Assert.Equal(Daldevel.RemoteDesktopManager.Properties.UIResources.FrmDiagnoseOfflineCache_WizardTitle_SQLite, Field<Gtk.Label>("lblHeader").Text);
            Assert.StartsWith("File does not exist", Field<Gtk.TextView>("txtOutput").Buffer.Text);
            window.Destroy();
            SQLiteHelper.PerformCacheAnalysis(dataSource.ConnectionString, false, line => { }, null);

            Assert.True(dataSource.Initialize());
            Assert.NotEqual(0, new FileInfo(file).Length);
        });

        [Fact]
        public void XmlFileIsReadAgainUnderItsChangedMasterKey() => TestProgram.Invoke(() =>
        {
            var file = Path.Combine(TestProgram.Home, Guid.NewGuid().ToString("N") + ".xml");
            var dataSource = new XmlConnectionDataSource { FileName = file, MasterKeyPassword = "first key", PromptForMasterKeyPassword = false };
            dataSource.SaveConnection(NewEntry("one"));
            dataSource.SaveConnection(NewEntry("two"));
            Assert.DoesNotContain("<Name>one</Name>", File.ReadAllText(file));

            // As the change of master key does: read under the old key, write under the new one.
            var connections = dataSource.GetConnections();
            dataSource.MasterKey = "second key".ToSecureString();
            dataSource.MasterKeyPassword = "second key";
            dataSource.RestoreConnections(connections);

            var reopened = new XmlConnectionDataSource { FileName = file, MasterKeyPassword = "second key", PromptForMasterKeyPassword = false };
            Assert.Equal(new[] { "one", "two" }, reopened.GetConnections().Select(c => c.Name).OrderBy(n => n).ToArray());
        });

        /// <summary>
        /// A data source that always asks for its master key asks again at the next start: the key
        /// typed at the open is not kept in the options.
        /// </summary>
        [Fact]
        public void MasterKeyTypedAtTheOpenIsNotKeptWhenAlwaysAsked() => TestProgram.Invoke(() =>
        {
            var file = Path.Combine(TestProgram.Home, Guid.NewGuid().ToString("N") + ".xml");
            new XmlConnectionDataSource { FileName = file, MasterKeyPassword = "typed key", PromptForMasterKeyPassword = false }.SaveConnection(NewEntry("asked"));
            var dataSource = new XmlConnectionDataSource { ID = Guid.NewGuid(), Name = "always asks", FileName = file };
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var window in Gtk.Window.ListToplevels().OfType<Client.Windows.AskMasterKeyWindow>().Where(w => w.Visible))
                {
                    window.MasterKey = "typed key";
                    window.Respond(Gtk.ResponseType.Ok);
                }
                return true;
            });
            var previous = ConnectionManager.DataSource;
            ConnectionManager.ClearLoadedDataSource();
            ConnectionManager.DataSource = dataSource;
            try
            {
                Assert.Contains(ConnectionManager.Connections, c => c.Name == "asked");
                Assert.Equal(string.Empty, dataSource.MasterKeyPassword);
            }
            finally
            {
                GLib.Source.Remove(answer);
                ConnectionManager.DataSource = previous;
                OptionManager.Options.DataSourceList.Remove(dataSource);
            }
        });

        /// <summary>
        /// A wrong master key typed at the prompt is answered with the program's own message alone
        /// (no text of the decryption's error), and the prompt asks again.
        /// </summary>
        [Fact]
        public void WrongMasterKeyIsAnsweredWithTheProgramsMessage() => TestProgram.Invoke(() =>
        {
            var file = Path.Combine(TestProgram.Home, Guid.NewGuid().ToString("N") + ".xml");
            new XmlConnectionDataSource { FileName = file, MasterKeyPassword = "right key", PromptForMasterKeyPassword = false }.SaveConnection(NewEntry("kept"));
            var keys = new System.Collections.Generic.Queue<string>(new[] { "wrong key", "right key" });
            string shown = null;
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.MessageDialog>().Where(d => d.Visible))
                {
                    shown = dialog.Text;
                    dialog.Respond(Gtk.ResponseType.Ok);
                }
                foreach (var window in Gtk.Window.ListToplevels().OfType<Client.Windows.AskMasterKeyWindow>().Where(w => w.Visible && keys.Count > 0))
                {
                    window.MasterKey = keys.Dequeue();
                    window.Respond(Gtk.ResponseType.Ok);
                }
                return true;
            });
            try
            {
                Assert.Equal("kept", new XmlConnectionDataSource { FileName = file }.GetConnections().Single().Name);
                Assert.Equal(Daldevel.RemoteDesktopManager.Properties.MsgResources.TheEnteredMasterkeyIsInvalid, shown);
            }
            finally
            {
                GLib.Source.Remove(answer);
            }
        });

        [Fact]
        public void SQLServerScriptParsesAsOneStatementPerBatch()
        {
            var dataSource = new SQLServerConnectionDataSource();
            var script = new TSql150Parser(true).Parse(new StringReader(dataSource.Upgrader.DBScriptInit), out var errors) as TSqlScript;

            Assert.Empty(errors.Select(e => e.Line + ": " + e.Message));
            var batches = Regex.Split(dataSource.Upgrader.DBScriptInit, @"^\s*GO\s*$", RegexOptions.Multiline).Count(b => !string.IsNullOrWhiteSpace(b));
            Assert.Equal(batches, script.Batches.Count);
            Assert.All(script.Batches, b => Assert.True(b.Statements.Count == 1 || b.Statements[0] is CreateTableStatement));
        }

        [Fact]
        public void SQLServerConnectionStringComesFromTheViewsFields() => TestProgram.Invoke(() =>
        {
            var dataSource = new SQLServerConnectionDataSource { Server = "127.0.0.1,1433", Database = "vault", LoginMode = SqlServerLoginMode.SQLSPI, User = "reader", Password = "secret" };
            var view = new Client.Views.DataSources.SQLServerConnectionView(dataSource, false);

            var connectionString = (string)typeof(Client.Views.DataSources.SQLServerConnectionView)
                .GetMethod("GetTestConnectionString", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(view, null);
            var builder = new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
            Assert.Equal(new[] { "127.0.0.1,1433", "vault", "reader", "secret" }, new[] { builder.DataSource, builder.InitialCatalog, builder.UserID, builder.Password });
        });
    
        [Fact]
        public void DataSourcesWindowSavesWhatItEdits() => TestProgram.Invoke(() =>
        {
            var file = Path.Combine(TestProgram.Home, Guid.NewGuid().ToString("N") + ".xml");
            var extra = new XmlConnectionDataSource { ID = Guid.NewGuid(), Name = "zz extra", FileName = file };
            OptionManager.Options.DataSourceList.Add(extra);
            Assert.Contains(DataSourceManager.DataSources, d => d.ID == extra.ID);

            // The window lists the data sources; its extra row is removed, then OK is clicked.
            GLib.Timeout.Add(200, () =>
            {
                var window = Gtk.Window.ListToplevels().OfType<Client.Windows.DataSourceOptionsWindow>().Single(w => w.Visible);
                Assert.Equal(DataSourceManager.DataSources.Select(d => d.ID), window.DataSources.Select(d => d.ID));
                var list = (Gtk.TreeView)typeof(Client.Windows.DataSourceOptionsWindow).GetField("dataSourceList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
                var store = (Gtk.ListStore)list.Model;
                store.IterNthChild(out var iter, Array.FindIndex(window.DataSources, d => d.ID == extra.ID));
                store.Remove(ref iter);
                window.Respond(Gtk.ResponseType.Accept);
                return false;
            });
            ActionManager.EditDataSource();

            Assert.DoesNotContain(DataSourceManager.DataSources, d => d.ID == extra.ID);
            OptionManager.LoadOptions();
            Assert.DoesNotContain(DataSourceManager.DataSources, d => d.ID == extra.ID);
            Assert.NotEmpty(DataSourceManager.DataSources);
        });

        /// <summary>
        /// Export in the data sources window with no row chosen, as after a delete, does nothing.
        /// </summary>
        [Fact]
        public void DataSourcesWindowExportsNothingWithNoRowChosen() => TestProgram.Invoke(() =>
        {
            var window = new Client.Windows.DataSourceOptionsWindow();
            var list = (Gtk.TreeView)typeof(Client.Windows.DataSourceOptionsWindow).GetField("dataSourceList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
            list.Selection.UnselectAll();

            var error = Record.Exception(() => typeof(Client.Windows.DataSourceOptionsWindow).GetMethod("OnExport", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(window, new object[] { null, EventArgs.Empty }));
            window.Destroy();

            Assert.Null(error);
        });

        /// <summary>
        /// A data source edit that is cancelled leaves what the next edit starts from as it was:
        /// the Dropbox editor's Clear validation, cancelled, keeps the token.
        /// </summary>
        [Fact]
        public void DataSourcesWindowDropsACancelledEdit() => TestProgram.Invoke(() =>
        {
            var window = new Client.Windows.DataSourceOptionsWindow();
            var list = (Gtk.TreeView)typeof(Client.Windows.DataSourceOptionsWindow).GetField("dataSourceList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
            var dropbox = new DropBoxConnectionDataSource { ID = Guid.NewGuid(), Name = "zz dropbox", UserToken = "token" };
            list.Selection.SelectIter(((Gtk.ListStore)list.Model).AppendValues(null, null, dropbox.Name, dropbox));

            GLib.Timeout.Add(200, () =>
            {
                var editor = Gtk.Window.ListToplevels().OfType<Client.Windows.DataSourceWindow>().Single(w => w.Visible);
                var view = LayoutTests.Descendants(editor).OfType<Client.Views.DataSources.DropboxConnectionView>().Single();
                typeof(Client.Views.DataSources.DropboxConnectionView).GetMethod("OnClearValidation", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(view, new object[] { null, EventArgs.Empty });
                editor.Respond(Gtk.ResponseType.Cancel);
                return false;
            });
            typeof(Client.Windows.DataSourceOptionsWindow).GetMethod("OnEdit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(window, new object[] { null, EventArgs.Empty });
            window.Destroy();

            Assert.Equal("token", ((DropBoxConnectionDataSource)window.CurrentDataSource).UserToken);
        });
    
        [Fact]
        public void LocalBackupIsWrittenToTheFolderAndReadBack() => TestProgram.Invoke(() =>
        {
            var dataSource = new XmlConnectionDataSource { Name = "backup " + Guid.NewGuid().ToString("N"), BackupConnectionType = BackupConnectionType.PersonalFolder };
            Assert.True(BackupManager.BackupForce(dataSource, new[] { NewEntry("one"), NewEntry("two") }, 2));

            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), dataSource.Name + FileExportBackupDescriptor.BackupExtension);
            Assert.Equal(new[] { "one", "two" }, ImportExportManager.ReadConnectionsFromRDMFile(file).Select(c => c.Name).OrderBy(n => n).ToArray());
        });
        [Fact]
        public void SecurityPreferencesKeepTheOfflinePassword() => TestProgram.Invoke(() =>
        {
            var view = new Client.Views.Preferences.SecurityPreferences.SecurityPreferencesView();
            T Field<T>(string name) => (T)view.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(view);
            Field<Gtk.RadioButton>("rbEnhancedSecurity").Active = true;
            Field<Gtk.Entry>("txtOfflineNewPassword").Text = "offline-pw";
            Field<Gtk.Entry>("txtOfflineConfirmPassword").Text = "offline-pw";
            Field<Gtk.CheckButton>("chkPromptForOfflineAccess").Active = true;
            try
            {
                Assert.True(view.Save());
                Assert.Equal(OfflineSecurity.Enhanced, OptionManager.Options.OfflineSecurity);
                Assert.True(OptionManager.Options.PromptForOfflineAccess);
                Assert.True(OfflineManager.CompareAndMigrateOfflinePassword("offline-pw".ToSecureString()));
            }
            finally
            {
                OfflineManager.ChangeOfflineSecurity(OfflineSecurity.Default, string.Empty, false);
            }
        });

        [Fact]
        public void OfflineCacheServesTheEntriesWhileOffline() => TestProgram.Invoke(() =>
        {
            // A Dropbox data source (over its stand-in) as its view adds it: offline mode allowed.
            var dataSource = new DropBoxConnectionDataSource { Name = "offline", UserToken = DropBoxManager.GetAccessToken(), FileName = Guid.NewGuid().ToString("N") + ".xml", PromptForMasterKeyPassword = false, OfflineMode = OfflineMode.Download };
            OptionManager.Options.DataSourceList.Add(dataSource);
            var previous = ConnectionManager.DataSource;
            ConnectionManager.ClearLoadedDataSource();
            ConnectionManager.DataSource = dataSource;
            try
            {
                ConnectionManager.AddConnection(dataSource, NewEntry("one"));
                ConnectionManager.AddConnection(dataSource, NewEntry("two"));
                Assert.True(ActionStateManager.GoOfflineState.Visible(null, null));

                OfflineManager.GoOffline(dataSource, true);
                Assert.True(OfflineManager.IsOffline);
                // As the tree is filled while offline: from the cache alone.
                Assert.True(ConnectionManager.LoadConnectionsFromOffline(dataSource.Engine, true));
                Assert.Equal(new[] { "one", "two" }, ConnectionManager.Connections.Select(c => c.Name).OrderBy(n => n).ToArray());

                OfflineManager.GoOnline(null);
                Assert.False(OfflineManager.IsOffline);
            }
            finally
            {
                ConnectionManager.DataSource = previous;
                OptionManager.Options.DataSourceList.Remove(dataSource);
            }
        });

        [Fact]
        public void XmlDataSourceSavesIntoItsChangedFile() => TestProgram.Invoke(() =>
        {
            var first = Path.Combine(TestProgram.Home, Guid.NewGuid().ToString("N") + ".xml");
            var second = Path.Combine(TestProgram.Home, Guid.NewGuid().ToString("N") + ".xml");
            var dataSource = new XmlConnectionDataSource { FileName = first, PromptForMasterKeyPassword = false };
            dataSource.SaveConnection(NewEntry("one"));

            dataSource.FileName = second;
            dataSource.SaveConnection(NewEntry("two"));

            Assert.Equal(new[] { "two" }, new XmlConnectionDataSource { FileName = second, PromptForMasterKeyPassword = false }.GetConnections().Select(c => c.Name).ToArray());
        });

        [Fact]
        public void SQLiteAdministrationLogKeepsItsCommentAndUser() => TestProgram.Invoke(() =>
        {
            var dataSource = new SQLiteConnectionDataSource { Database = Path.Combine(TestProgram.Home, Guid.NewGuid().ToString("N") + ".db") };
            Assert.True(dataSource.Initialize());
            dataSource.Log.LogAdministrationAudit(new LogAdministrationAuditInfo(dataSource.ID.ToString(), ConnectionLogMessage.UserAdded, "Web01") { Comment = "audit comment" });

            var row = dataSource.GetData("SELECT Comment, LoggedUserName, StartDateTime FROM ConnectionLog").Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("audit comment", row["Comment"]);
            Assert.Equal(SecurityManager.CurrentLoggedUserName, row["LoggedUserName"]);
            Assert.NotEqual(DBNull.Value, row["StartDateTime"]);
        });

        /// <summary>
        /// Offline with offline editing allowed, a delete is kept for the offline store: the delete
        /// reports success.
        /// </summary>
        [Fact]
        public void OfflineDeleteWithOfflineEditingReportsSuccess() => TestProgram.Invoke(() =>
        {
            var dataSource = NewMySQLSchema();
            var entry = NewEntry("deleted offline");
            dataSource.SaveConnection(entry);
            dataSource.LastKnownOfflineMode = OfflineMode.All;

            var previous = ConnectionManager.DataSource;
            using (new AllowOfflineCheckDisabler())
            {
                ConnectionManager.ClearLoadedDataSource();
                ConnectionManager.DataSource = dataSource;
                try
                {
                    dataSource.IsOffline = true;
                    dataSource.Engine.InternalConnectionList.Add(entry);

                    Assert.True(ConnectionManager.DeleteConnection(dataSource, entry));
                }
                finally
                {
                    dataSource.IsOffline = false;
                    ConnectionManager.DataSource = previous;
                }
            }
        });

        /// <summary>
        /// Settings that a data source's engine already holds are kept when the offline copy is
        /// asked for only if not yet loaded.
        /// </summary>
        [Fact]
        public void OfflineSettingsDoNotReplaceLoadedSettings() => TestProgram.Invoke(() =>
        {
            var dataSource = new SQLiteConnectionDataSource { Database = Path.Combine(TestProgram.Home, Guid.NewGuid().ToString("N") + ".db") };
            Assert.True(dataSource.Initialize());
            dataSource.Engine.DataSourceSettings = new DataSourceSettings { SystemMessage = "loaded" };

            ConnectionManager.LoadDataSourceSettingsFromOfflineIfNotYetLoaded(dataSource);

            Assert.Equal("loaded", dataSource.Engine.DataSourceSettings.SystemMessage);
        });

        /// <summary>
        /// Entries merged into a data source that is not the current one are kept to that data
        /// source's departments.
        /// </summary>
        [Fact]
        public void MergedEntriesKeepToTheMergedDataSourcesDepartments() => TestProgram.Invoke(() =>
        {
            var dataSource = new SQLiteConnectionDataSource { Database = Path.Combine(TestProgram.Home, Guid.NewGuid().ToString("N") + ".db") };
            Assert.True(dataSource.Initialize());
            dataSource.Filters.Departments = new[] { "Sales" };
            var kept = NewEntry("kept");
            kept.Group = "Sales";
            var hidden = NewEntry("hidden");
            hidden.Group = "Support";

            Daldevel.RemoteDesktopManager.Kernel.Kernel.ConnectionService.DoMergeConnections(dataSource, new[] { kept, hidden }, false);

            var names = dataSource.Engine.InternalConnectionList.List.Select(c => c.Name).ToArray();
            Assert.Contains("kept", names);
            Assert.DoesNotContain("hidden", names);
        });

        /// <summary>
        /// One version of an entry's history, chosen by its ID and a date, is deleted from MySQL.
        /// </summary>
        [Fact]
        public void MySQLHistoryVersionIsDeletedByItsIDAndDate() => TestProgram.Invoke(() =>
        {
            var dataSource = NewMySQLSchema();
            var entry = NewEntry("first name");
            dataSource.SaveConnection(entry);
            entry.Name = "second name";
            dataSource.SaveConnection(entry);
            var version = dataSource.Log.GetHistory(entry.ID).First();

            Assert.True(dataSource.Log.DeleteHistory(new Daldevel.RemoteDesktopManager.Business.Entities.DeleteHistoryFilter { Mode = DeleteHistoryMode.Filter, HistoryID = version.ID, ModifiedDate = DateTime.UtcNow.AddDays(1) }));
            Assert.DoesNotContain(dataSource.Log.GetHistory(entry.ID), h => h.ID == version.ID);
        });

        /// <summary>
        /// A version of an entry in the default vault, whose history row has no RepositoryID, is
        /// read back from MySQL.
        /// </summary>
        [Fact]
        public void MySQLHistoryVersionOfTheDefaultVaultIsReadBack() => TestProgram.Invoke(() =>
        {
            var dataSource = NewMySQLSchema();
            var entry = NewEntry("first name");
            dataSource.SaveConnection(entry);
            entry.Name = "second name";
            dataSource.SaveConnection(entry);
            var version = dataSource.Log.GetHistory(entry.ID).First();
            // As a row written before vaults holds it.
            dataSource.ExecuteNonQuery("UPDATE ConnectionHistory SET RepositoryID = NULL");

            Assert.Equal("first name", dataSource.Log.GetConnectionFromHistory(entry.ID, version.ID, Guid.Empty)?.Name);
        });

        /// <summary>
        /// The activity logs of a private vault are deleted from MySQL, whose private vault is a
        /// database of its own.
        /// </summary>
        [Fact]
        public void MySQLPrivateVaultLogsAreDeleted() => TestProgram.Invoke(() =>
        {
            var dataSource = NewMySQLSchema();

            Assert.True(dataSource.Log.DeleteLogs(new DeleteConnectionLogFilter { Date = DateTime.UtcNow, Scope = DeleteHistoryScope.PrivateVault }));
        });

        /// <summary>
        /// A Windows user deleted from MySQL takes its server login, made under its MySQL name.
        /// </summary>
        [Fact]
        public void MySQLWindowsUserIsDeletedWithItsLogin() => TestProgram.Invoke(() =>
        {
            var dataSource = NewMySQLSchema();
            var name = @"CI\" + dataSource.Database;
            var login = MySQLConnectionDataSource.GetMySqlUserNameFromDomainName(name);
            dataSource.ExecuteNonQuery($"CREATE USER `{login}` IDENTIFIED BY 'ci-login-pw'");
            var user = new Daldevel.RemoteDesktopManager.Business.Entities.UserEntity(
                new Daldevel.RemoteDesktopManager.Business.Entities.UserAccountEntity { ID = Guid.NewGuid() },
                new Daldevel.RemoteDesktopManager.Business.Entities.UserSecurityEntity { ID = Guid.NewGuid(), Name = name, CustomSecurityEntity = new CustomSecurity { IntegratedSecurity = true } },
                null);

            Assert.True(dataSource.Security.DeleteUser(user));
            Assert.Null(dataSource.ExecuteScalar<object>("select 1 from mysql.user where user = ?", new[] { dataSource.CreateParameter("@User", login) }));
        });

        [Fact]
        public void MySQLUserWhoseTlsOptionIsAnyIsSavedWithoutFailedCommands() => TestProgram.Invoke(() =>
        {
            var dataSource = NewMySQLSchema();
            var id = Guid.NewGuid();
            var user = new Daldevel.RemoteDesktopManager.Business.Entities.UserEntity(
                new Daldevel.RemoteDesktopManager.Business.Entities.UserAccountEntity { ID = id },
                new Daldevel.RemoteDesktopManager.Business.Entities.UserSecurityEntity { ID = id, Name = "tls" + dataSource.Database, CustomSecurityEntity = new CustomSecurity { TlsOption = TlsOption.Any } },
                new Daldevel.RemoteDesktopManager.Business.Entities.UserProfileEntity { ID = id, FirstName = "Tess" });
            var shown = new System.Collections.Generic.List<string>();
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.MessageDialog>().Where(d => d.Visible))
                {
                    shown.Add(dialog.Text);
                    dialog.Respond(Gtk.ResponseType.Ok);
                }
                return true;
            });
            try
            {
                dataSource.Security.SaveUser(user, false, "ci-tls-pw", new SecuritySubDataSource.SaveUserInfoAdvancedCustomData(true, false), new Guid[0], SaveUserElement.All);
            }
            finally
            {
                GLib.Source.Remove(answer);
                dataSource.Security.DeleteUser(user);
            }

            Assert.Empty(shown);
        });

        /// <summary>
        /// An FTP data source reached through the local sshd: "Resume and remember server" at the
        /// host key question connects, and the key is remembered.
        /// </summary>
        [Fact]
        public void FtpDataSourceOverSshRemembersTheHostKeyWhenAsked()
        {
            var host = Environment.GetEnvironmentVariable("TEST_SSH_HOST");
            var sshPort = Environment.GetEnvironmentVariable("TEST_SSH_PORT");
            var user = Environment.GetEnvironmentVariable("TEST_SESSION_USER");
            var password = Environment.GetEnvironmentVariable("TEST_SESSION_PASSWORD");
            var knownHosts = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Daldevel", "known_hosts");
            var key = "ssh " + host + ":" + sshPort + " ";
            // The key is forgotten before and after, as the SSH session tests expect the question.
            void ForgetKey()
            {
                if (File.Exists(knownHosts))
                {
                    File.WriteAllLines(knownHosts, File.ReadAllLines(knownHosts).Where(line => !line.StartsWith(key)));
                }
            }
            ForgetKey();
            var dataSource = new FtpConnectionDataSource
            {
                Filename = "entries.xml",
                FtpConnection = new FtpConnection
                {
                    Host = host, Port = int.Parse(Environment.GetEnvironmentVariable("TEST_FTP_PORT")), UserName = user, Password = password,
                    UseFtpOverSsh = true, FtpSshHost = host, FtpSshPort = int.Parse(sshPort), FtpSshUserName = user, FtpSshPassword = password
                }
            };
            var answer = TestProgram.Invoke(() => GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Client.Windows.YesNoCancelMessageDialog>().Where(d => d.Visible))
                {
                    dialog.Respond(Gtk.ResponseType.No);
                }
                return true;
            }));
            try
            {
                Assert.True(dataSource.Initialize());
                Assert.Contains(File.ReadAllLines(knownHosts), line => line.StartsWith(key));
            }
            finally
            {
                TestProgram.Invoke(() => GLib.Source.Remove(answer));
                ForgetKey();
            }
        }
    }
}
