using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules that rest on values set under one name and tested under another: the menu's
    /// open modes, the resolve mode of opening a session, the credential types offered.
    /// </summary>
    [Collection("Gtk")]
    public class EnumRuleTests
    {
        [Fact]
        public void MenuOpenModesReachTheWebConnectorTheyName()
        {
            var descriptor = new WebBrowserConnectionConnectorDescriptor { Descriptor = new WebBrowserConnectionTypeDescriptor() };
            var entry = new Connection { ConnectionType = ConnectionType.WebBrowser, OpenEmbedded = false };

            Assert.IsType<EmbeddedWebBrowserConnector>(descriptor.CreateConnector(entry, OpenConnectionMode.OpenEmbedded));

            entry.OpenEmbedded = true;
            Assert.IsType<WebBrowserConnector>(descriptor.CreateConnector(entry, OpenConnectionMode.OpenExternal));
        }

        [Fact]
        public void OpeningASessionReachesThePasswordListChoice() => TestProgram.Invoke(() =>
        {
            var credential = new Connection { ConnectionType = ConnectionType.Credential };
            credential.Credentials.CredentialType = CredentialResolverConnectionType.PasswordList;
            credential.Credentials.PasswordList = new[]
            {
                new PasswordListItem { Id = "a", User = "alice", Password = "one" },
                new PasswordListItem { Id = "b", User = "bob", Password = "two" }
            };
            credential.Credentials.PasswordListItemId = "b";

            // The mode that ConnectionManager.Prepare hands on when a session opens.
            var resolver = CredentialTypeManager.ResolveCredentials(credential, new Connection(), CredentialRepositoryDestination.Current, CredentialResolveMode.Default);

            Assert.Equal("bob", resolver?.UserName);
            Assert.Equal("two", resolver.Password);
        });

        [Fact]
        public void CredentialTypesWithSettingsAreOfferedForAdd()
        {
            Assert.True(SupportManager.IsAddSupport(new DefaultCredentialResolverConnectionTypeDescriptor()));
            Assert.True(SupportManager.IsAddSupport(new PasswordListResolverConnectionTypeDescriptor()));
            Assert.False(SupportManager.IsAddSupport(new WindowsVaultCredentialResolverConnectionTypeDescriptor()));
        }

        [Fact]
        public void SessionsWithTheirOwnViewsAreOfferedForAdd()
        {
            Assert.True(SupportManager.IsAddSupport(new RDPConnectionTypeDescriptor()));
            Assert.True(SupportManager.IsAddSupport(new VNCConnectionTypeDescriptor()));
            Assert.True(SupportManager.IsAddSupport(new WaykConnectionTypeDescriptor()));
            // The Open action of a web entry asks the same.
            Assert.True(SupportManager.IsAddSupport(new WebBrowserConnectionTypeDescriptor()));
            Assert.False(SupportManager.IsAddSupport(new TeamViewerConnectionTypeDescriptor()));
        }

        [Fact]
        public void MainMenuViewItemsShowInTheMainApplication() => TestProgram.Invoke(() =>
        {
            Assert.True(ActionStateManager.OpenedConnectionState.Visible(null, null));
            Assert.True(ActionStateManager.FavoriteConnectionState.Visible(null, null));
        });

        [Fact]
        public void ImportedRdpDepthAndSoundReachTheSession() => TestProgram.Invoke(() =>
        {
            var file = System.IO.Path.Combine(TestProgram.Home, "depth.rdp");
            System.IO.File.WriteAllText(file, "full address:s:127.0.0.1\r\nsession bpp:i:16\r\naudiomode:i:0\r\n");

            var imported = new Connection { ConnectionType = ConnectionType.RDPConfigured };
            Assert.True(ImportExportManager.ImportFromRDPFile(imported, file));
            var rdp = Daldevel.RemoteDesktopManager.Kernel.Kernel.RDPService;
            Assert.Equal(new[] { 16, 2 }, new[] { rdp.GetColorIntValue(imported.ScreenColor), rdp.GetSoundHookIntValue(imported.SoundHook) });
        });

        /// <summary>
        /// The custom size that an entry's RDP page edits (Custom) is the one its .rdp file is
        /// written with (CustomSize).
        /// </summary>
        [Fact]
        public void RdpEntrysCustomSizeReachesItsRdpFile() => TestProgram.Invoke(() =>
        {
            var entry = new Connection { ConnectionType = ConnectionType.RDPConfigured, ScreenSize = ScreenSize.Custom };
            entry.RDP.CustomWidth = 1024;
            entry.RDP.CustomHeight = 700;

            var rdp = ImportExportManager.WriteToRDP(entry, OpenConnectionMode.External);
            Assert.Contains("desktopwidth:i:1024", rdp);
            Assert.Contains("desktopheight:i:700", rdp);
        });

        [Fact]
        public void DatabaseDataSourcesKeepAPersonalVault() => TestProgram.Invoke(() =>
        {
            Assert.True(PrivateConnectionManager.IsSupported(new MariaDBConnectionDataSource()));
            Assert.False(PrivateConnectionManager.IsSupported(new SQLiteConnectionDataSource()));
        });

        /// <summary>
        /// A document that the document page saves in mode Local from a typed path opens that file.
        /// </summary>
        [Fact]
        public void DocumentSavedInModeLocalOpensItsFile() => TestProgram.Invoke(() =>
        {
            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "local-" + System.Guid.NewGuid().ToString("N") + ".txt");
            System.IO.File.WriteAllText(file, "local notes");
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.Document);
            entry.Document.DocumentDataMode = DocumentDataMode.Local;
            ConnectionManager.UpdateDocument(entry, file);
            Assert.Equal("local notes", System.IO.File.ReadAllText(Daldevel.RemoteDesktopManager.Kernel.Kernel.DocumentTypeService.PrepareDocument(entry, true)));
        });
    

        [Fact]
        public void PagesListEachMeaningOnceAndSaveWhatTheCallersRead() => TestProgram.Invoke(() =>
        {
            T Field<T>(object view, string name) => (T)view.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(view);
            string[] Rows(object view, string name)
            {
                var rows = new System.Collections.Generic.List<string>();
                var combo = Field<Gtk.ComboBox>(view, name);
                combo.Model.Foreach((model, path, iter) => { rows.Add((string)model.GetValue(iter, 0)); return false; });
                return rows.ToArray();
            }

            var dataSource = new MySQLConnectionDataSource();
            var mysql = new Client.Views.DataSources.MySQLConnectionView(dataSource, false);
            Assert.Equal(new[] { "Ping", "None", "WaykNow", "FromLastLoginStatus" }, Rows(mysql, "cbPingMethod"));
            Assert.Equal(new[] { "Cache", "Disabled", "IntelligentCache" }, Rows(mysql, "cbCachingMode"));
            mysql.SaveDataSourceObject(dataSource);
            // As the options keep a data source over a restart.
            var read = (MySQLConnectionDataSource)SerializationManager.LoadObjectFromString(SerializationManager.SaveObjectToString(dataSource), typeof(MySQLConnectionDataSource));
            Assert.Equal(PingOnlineMethod.Ping, read.PingOnlineMethod);
            Assert.True(read.CachingEnabled);

            var rdp = new Client.Views.Connections.ConnectionSettings.RDPConnectionSettingsView(new Connection { ConnectionType = ConnectionType.RDPConfigured });
            Assert.Equal(new[] { "Default", "True", "False" }, Rows(rdp, "cbAutoLogoff"));
            Assert.Equal(new[] { "Default", "True", "False" }, Rows(rdp, "cbSandboxing"));
            Assert.Equal(new[] { "Database", "File", "Both", "Nothing" }, Rows(new Client.Views.Preferences.AdvancedPreferences.AdvancedPreferencesView(), "cbLogTypes"));
            // The embedded session logs off on Yes, the name it reads for True.
            Assert.Equal(DefaultBoolean.True, DefaultBoolean.Yes);

            // A new SQL Server form set to the custom login, its user given in Settings.
            var sql = new SQLServerConnectionDataSource();
            var sqlView = new Client.Views.DataSources.SQLServerConnectionView(sql, false);
            Assert.Equal(new[] { "SQLServerAuthentication", "Integrated", "Credential", "AzureActiveDirectoryInteractive", "CustomLogin", "ActiveDirectoryPassword" }, Rows(sqlView, "cbLoginMode"));
            Field<Gtk.ComboBox>(sqlView, "cbLoginMode").Active = 4;
            Field<Gtk.Entry>(sqlView, "txtCustomUsername").Text = "custom";
            Field<Gtk.Button>(sqlView, "butCustomLoginConnect").Click();
            sqlView.SaveDataSourceObject(sql);
            var readSql = (SQLServerConnectionDataSource)SerializationManager.LoadObjectFromString(SerializationManager.SaveObjectToString(sql), typeof(SQLServerConnectionDataSource));
            Assert.Equal("custom", new System.Data.SqlClient.SqlConnectionStringBuilder(readSql.SqlServerConnectionString).UserID);
        });
    }
}
