using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Import and export, the update check, the start's second phase, the options window, the
    /// application lock and the log view, through the program's managers and windows as the client
    /// calls them, on the program's GTK thread.
    /// </summary>
    [Collection("Gtk")]
    public class ImportExportTests
    {
        private static Connection Rdp(string name, string host)
        {
            var connection = new Connection { Name = name, Group = "Servers", ConnectionType = ConnectionType.RDPConfigured };
            connection.Host = host;
            connection.ID = Guid.NewGuid();
            return connection;
        }

        [Fact]
        public void RdmExportWithMasterKeyImportsBackAndRefusesAWrongKey() => TestProgram.Invoke(() =>
        {
            var file = Path.Combine(TestProgram.Home, "two.rdm");
            var connections = new[] { Rdp("one", "127.0.0.1"), Rdp("two", "localhost") };

            ImportExportManager.ExportToRDMFile(file, connections, true, false, false, "secret".ToSecureString());

            var content = File.ReadAllText(file);
            Assert.DoesNotContain("127.0.0.1", content);
            var back = ImportExportManager.ReadConnectionsFromRDMFile(file, "secret");
            Assert.Equal(new[] { "one", "two" }, back.Select(c => c.Name).OrderBy(n => n));
            Assert.Equal("localhost", back.Single(c => c.Name == "two").Host);
            Assert.NotEqual(SaveResult.Success, ImportExportHelper.Unprotect(content, "wrong").Result);
        });

        /// <summary>
        /// An .rdm export with its related entries but without credentials leaves out the password
        /// of the credential entry that an exported entry's gateway links to.
        /// </summary>
        [Fact]
        public void RdmExportWithoutCredentialsLeavesOutTheLinkedCredentialsPassword() => TestProgram.Invoke(() =>
        {
            var credential = new Connection { ID = Guid.NewGuid(), ConnectionType = ConnectionType.Credentials, Name = "linked-credential" };
            credential.Credentials.UserName = "alice";
            credential.Credentials.Password = "pa55word";
            var entry = Rdp("linked-rdp", "127.0.0.1");
            entry.RDP.GatewayCredentialConnectionID = credential.ID.ToString();
            ConnectionManager.DataSource.SaveConnection(credential);
            ConnectionManager.LoadConnections(ConnectionManager.DataSource);
            var file = Path.Combine(TestProgram.Home, "related.rdm");

            ImportExportManager.ExportToRDMFile(file, new[] { entry }, false, false, true);

            var back = ImportExportManager.ReadConnectionsFromRDMFile(file);
            Assert.True(string.IsNullOrEmpty(back.Single(c => c.ID == credential.ID).Credentials.Password));
        });

        /// <summary>
        /// An .rdm export without credentials leaves the exported entry's password history in the
        /// data source.
        /// </summary>
        [Fact]
        public void RdmExportWithoutCredentialsKeepsTheEntrysPasswordHistory() => TestProgram.Invoke(() =>
        {
            var entry = Rdp("history-rdp", "127.0.0.1");
            entry.MetaInformation.PasswordHistory = new[] { new PasswordHistory { ItemID = entry.ID.ToString() } };

            ImportExportManager.ExportToRDMFile(Path.Combine(TestProgram.Home, "history.rdm"), new[] { entry }, false, false, false);

            Assert.Single(entry.MetaInformation.PasswordHistory);
        });

        /// <summary>
        /// Import in folder: an .rdm entry's own folder is nested under the chosen one with the
        /// groups' backslash.
        /// </summary>
        [Fact]
        public void RdmImportIntoAFolderNestsTheEntrysFolderUnderIt() => TestProgram.Invoke(() =>
        {
            var file = Path.Combine(TestProgram.Home, "nested.rdm");
            var entry = Rdp("nested-" + Guid.NewGuid().ToString("N"), "127.0.0.1");
            ImportExportManager.ExportToRDMFile(file, new[] { entry }, true, false, false);

            ListImported(() => ImportExportManager.ImportOrLinkFiles(new[] { file }, "Target"));

            Assert.Equal(@"Target\Servers", ConnectionManager.Connections.Single(c => c.Name == entry.Name).Group);
        });

        /// <summary>
        /// An .rdm entry imported into the root moves into a folder as the tree's drop moves it.
        /// </summary>
        [Fact]
        public void RdmEntryImportedAtTheRootMovesIntoAFolder() => TestProgram.Invoke(() =>
        {
            var file = Path.Combine(TestProgram.Home, "root.rdm");
            var entry = new Connection { Name = "root-" + Guid.NewGuid().ToString("N"), ConnectionType = ConnectionType.RDPConfigured, ID = Guid.NewGuid() };
            ImportExportManager.ExportToRDMFile(file, new[] { entry }, true, false, false);
            ListImported(() => ImportExportManager.ImportOrLinkFiles(new[] { file }, string.Empty));
            UIManager.FrmMain.RefreshView(false);
            var tree = (Client.Views.Controls.ConnectionTreeView)UIManager.FrmMain.TreeSource;
            var imported = ConnectionManager.Connections.Single(c => c.Name == entry.Name);
            tree.SelectConnections(new[] { imported });

            GroupConnectionManager.MoveConnections(ConnectionManager.DataSource, tree, "Moved", new[] { imported }, new string[0], 2);

            Assert.Equal("Moved", ConnectionManager.Connections.Single(c => c.Name == entry.Name).Group);
        });

        [Fact]
        public void RdpExportImportsBackIntoAnEntry() => TestProgram.Invoke(() =>
        {
            var file = Path.Combine(TestProgram.Home, "one.rdp");
            var entry = Rdp("one", "127.0.0.1");
            // Written with the .rdp file's numbers (the external client reads the same file).
            entry.RDP.ConnectionType = RDPNetworkConnectionType.LAN;
            entry.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.Detect;
            entry.KeyboardHook = KeyboardHook.Remote;
            entry.AuthentificationLevel = AuthentificationLevel.ServerAuthentificationRequired;
            ImportExportManager.ExportToRDPFile(entry, file, OpenConnectionMode.External);

            var imported = new Connection { ConnectionType = ConnectionType.RDPConfigured };
            Assert.True(ImportExportManager.ImportFromRDPFile(imported, file));
            Assert.Equal("127.0.0.1", imported.Host);
            Assert.Equal(RDPNetworkConnectionType.LAN, imported.RDP.ConnectionType);
            Assert.Equal(RDPGatewayUsageMethod.Detect, imported.RDP.GatewayUsageMethod);
            Assert.Equal(KeyboardHook.Remote, imported.KeyboardHook);
            Assert.Equal(AuthentificationLevel.ServerAuthentificationRequired, imported.AuthentificationLevel);
        });

        [Fact]
        public void LinkedRdpAndVncFilesBecomeEntriesThatTheSessionsOpen() => TestProgram.Invoke(() =>
        {
            File.WriteAllText(Path.Combine(TestProgram.Home, "linked.rdp"), "full address:s:127.0.0.1:3390\n");
            File.WriteAllText(Path.Combine(TestProgram.Home, "linked.vnc"), "[connection]\nhost=127.0.0.1\nport=5970\n");
            ListImported(() => ImportExportManager.ImportOrLinkFiles(new[] { "linked.rdp", "linked.vnc" }.Select(file => Path.Combine(TestProgram.Home, file)), string.Empty, true));

            var linked = ConnectionManager.Connections.Where(c => c.Name == "linked").ToArray();
            Assert.Equal(2, linked.Length);
            Assert.All(linked, c => Assert.NotNull(ConnectionTypeManager.FindConnector(c.ConnectionType, c.ConnectionSubType)));
            Assert.EndsWith("linked.vnc", linked.Single(c => c.ConnectionType == ConnectionType.VNC).VNC.ConfigFileName);
        });

        /// <summary>
        /// Runs an import, answering the program's dialogs with OK; returns the names that the
        /// import list showed.
        /// </summary>
        private static string[] ListImported(Action import)
        {
            var listed = new string[0];
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.Dialog>().Where(d => d.Visible))
                {
                    if (dialog is Client.Windows.ImportItemsWindow list)
                        listed = list.SelectedImportItems.Select(item => item.Name).ToArray();
                    dialog.Respond(Gtk.ResponseType.Ok);
                }
                return true;
            });
            try
            {
                import();
            }
            finally
            {
                GLib.Source.Remove(answer);
            }
            return listed.OrderBy(name => name).ToArray();
        }

        private static string[] ImportFiles(params string[] files) => ListImported(() => ImportExportManager.ImportOrLinkFiles(files.Select(file => Path.Combine(TestProgram.Home, file)), string.Empty));

        [Fact]
        public void CsvRdcmanJumpDesktopAndVisionappFilesImportIntoTheDataSource() => TestProgram.Invoke(() =>
        {
            File.WriteAllText(Path.Combine(TestProgram.Home, "s.csv"), "Name,Host,ConnectionType,Group\ncsv-one,127.0.0.1,RDP configured,Lab\n");
            File.WriteAllText(Path.Combine(TestProgram.Home, "l.rdg"), "<RDCMan><file><properties><name>Lab</name></properties><server><name>localhost</name><displayName>rdg-one</displayName></server></file></RDCMan>");
            File.WriteAllText(Path.Combine(TestProgram.Home, "o.vrd"), "<?xml version=\"1.0\"?><vRDConfigurationFile><Connection><Name>vrd-one</Name><ServerName>127.0.0.1</ServerName></Connection></vRDConfigurationFile>");
            ZipHelper.CreateZipFileFromString(Path.Combine(TestProgram.Home, "j.zip"), "c.json", "{\"TypeCode\":1,\"DisplayName\":\"jump-one\",\"UniqueId\":\"c\",\"TcpHostName\":\"localhost\",\"TcpPort\":3390}");

            File.WriteAllText(Path.Combine(TestProgram.Home, "o.vre"), "<?xml version=\"1.0\"?><vRDConfig><Connections><Connection><Id>2</Id><ConnectionName>vre-one</ConnectionName><DefaultProtocol>0</DefaultProtocol><ServerName>127.0.0.1</ServerName></Connection></Connections>"
                + "<Folders><Folder><Id>1</Id><Name>Remote</Name></Folder></Folders><IndexTable><Item><Id>2</Id><ParentItemId>1</ParentItemId></Item></IndexTable></vRDConfig>");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "branch.rde"), Path.Combine(TestProgram.Home, "branch.rde"), true);

            Assert.Equal(new[] { "csv-one", "jump-one", "rde-rdp", "rde-vnc", "rdg-one", "vrd-one", "vre-one" }, ImportFiles("s.csv", "l.rdg", "o.vrd", "o.vre", "j.zip", "branch.rde"));

            var imported = ConnectionManager.Connections;
            Assert.Equal("127.0.0.1", imported.Single(c => c.Name == "csv-one").Host);
            Assert.Equal("Lab", imported.Single(c => c.Name == "rdg-one").Group);
            Assert.Equal(ConnectionType.RDPConfigured, imported.Single(c => c.Name == "jump-one").ConnectionType);
            Assert.Equal("127.0.0.1", imported.Single(c => c.Name == "vrd-one").Host);
            Assert.Equal("Branch", imported.Single(c => c.Name == "rde-rdp").Group);
            Assert.Equal("Remote", imported.Single(c => c.Name == "vre-one").Group);
        });

        [Fact]
        public void VrdSeparateWindowEntryOpensOutsideTheTabsAndNoPortAddsNoColon() => TestProgram.Invoke(() =>
        {
            File.WriteAllText(Path.Combine(TestProgram.Home, "w.vrd"), "<?xml version=\"1.0\"?><vRDConfigurationFile><Connection><Name>vrd-window</Name><ServerName>127.0.0.1</ServerName><SeparateWindow>true</SeparateWindow></Connection></vRDConfigurationFile>");

            Assert.Equal(new[] { "vrd-window" }, ImportFiles("w.vrd"));
            var imported = ConnectionManager.Connections.Single(c => c.Name == "vrd-window");
            Assert.False(imported.OpenEmbedded);
            Assert.Equal("127.0.0.1", imported.Url);
        });

        [Fact]
        public void RdgAndVreEntriesWithoutAPortKeepTheBareHost() => TestProgram.Invoke(() =>
        {
            File.WriteAllText(Path.Combine(TestProgram.Home, "np.rdg"), "<RDCMan><file><server><name>127.0.0.1</name><displayName>rdg-noport</displayName></server></file></RDCMan>");
            File.WriteAllText(Path.Combine(TestProgram.Home, "np.vre"), "<?xml version=\"1.0\"?><vRDConfig><Connections><Connection><Id>2</Id><ConnectionName>vre-noport</ConnectionName><DefaultProtocol>0</DefaultProtocol><ServerName>127.0.0.1</ServerName></Connection></Connections>"
                + "<Folders><Folder><Id>1</Id><Name>Remote</Name></Folder></Folders><IndexTable><Item><Id>2</Id><ParentItemId>1</ParentItemId></Item></IndexTable></vRDConfig>");

            Assert.Equal(new[] { "rdg-noport", "vre-noport" }, ImportFiles("np.rdg", "np.vre"));
            Assert.Equal("127.0.0.1", ConnectionManager.Connections.Single(c => c.Name == "rdg-noport").Url);
            Assert.Equal("127.0.0.1", ConnectionManager.Connections.Single(c => c.Name == "vre-noport").Url);
        });

        [Fact]
        public void JumpDesktopArchiveEntryWithoutATypeCodeIsSkipped() => TestProgram.Invoke(() =>
        {
            var folder = Path.Combine(TestProgram.Home, "jump-notype");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.json"), "{\"DisplayName\":\"jump-untyped\"}");
            File.WriteAllText(Path.Combine(folder, "b.json"), "{\"TypeCode\":1,\"DisplayName\":\"jump-typed\",\"UniqueId\":\"t\",\"TcpHostName\":\"localhost\"}");
            Assert.True(ZipHelper.CreateZipFileFromFolder(folder, "jump-notype.zip"));

            Assert.Equal(new[] { "jump-typed" }, ImportFiles("jump-notype.zip"));

            // A file that is no archive: the password prompt is left blank, and nothing is imported.
            File.WriteAllText(Path.Combine(TestProgram.Home, "jump-plain.zip"), "not an archive");
            ListImported(() => Assert.Null(Daldevel.RemoteDesktopManager.Business.Importers.JumpDesktopImporter.Import(Path.Combine(TestProgram.Home, "jump-plain.zip"))));
        });

        [Fact]
        public void JumpDesktopComputerWithAFixedResolutionKeepsItAsTheCustomSize() => TestProgram.Invoke(() =>
        {
            var folder = Path.Combine(TestProgram.Home, "jump-size");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.json"), "{\"TypeCode\":1,\"DisplayName\":\"jump-fixed\",\"UniqueId\":\"f\",\"TcpHostName\":\"localhost\",\"MatchScreenResolution\":false,\"ResolutionWidth\":1280,\"ResolutionHeight\":800}");
            File.WriteAllText(Path.Combine(folder, "b.json"), "{\"TypeCode\":1,\"DisplayName\":\"jump-match\",\"UniqueId\":\"m\",\"TcpHostName\":\"localhost\",\"MatchScreenResolution\":true}");
            Assert.True(ZipHelper.CreateZipFileFromFolder(folder, "jump-size.zip"));

            Connection[] imported = null;
            ListImported(() => imported = Daldevel.RemoteDesktopManager.Business.Importers.JumpDesktopImporter.Import(Path.Combine(TestProgram.Home, "jump-size.zip")));
            var fixedSize = imported.Single(c => c.Name == "jump-fixed");
            Assert.Equal(ScreenSize.Custom, fixedSize.ScreenSize);
            Assert.Equal(1280, fixedSize.RDP.CustomWidth);
            Assert.Equal(ScreenSize.Automatic, imported.Single(c => c.Name == "jump-match").ScreenSize);
        });

        [Fact]
        public void RdgSoundLeftAtTheRemoteComputerOrNotPlayedKeepsItsChoice() => TestProgram.Invoke(() =>
        {
            File.WriteAllText(Path.Combine(TestProgram.Home, "sound.rdg"), "<RDCMan><file><server><name>127.0.0.1</name><displayName>rdg-remote-sound</displayName><localResources inherit=\"None\"><audioRedirection>1</audioRedirection></localResources></server></file></RDCMan>");
            File.WriteAllText(Path.Combine(TestProgram.Home, "sound27.rdg"), "<RDCMan programVersion=\"2.7\"><file><server><properties><name>127.0.0.1</name><displayName>rdg-v27-no-sound</displayName></properties>"
                + "<localResources inherit=\"None\"><audioRedirection>2</audioRedirection></localResources></server></file></RDCMan>");

            Assert.Equal(new[] { "rdg-remote-sound", "rdg-v27-no-sound" }, ImportFiles("sound.rdg", "sound27.rdg"));
            Assert.Equal(SoundHook.Remote, ConnectionManager.Connections.Single(c => c.Name == "rdg-remote-sound").SoundHook);
            var noSound = ConnectionManager.Connections.Single(c => c.Name == "rdg-v27-no-sound");
            Assert.Equal(SoundHook.Disabled, noSound.SoundHook);
            Assert.Equal("127.0.0.1", noSound.Url);
        });

        [Fact]
        public void RdgV27ServerThatRequiresAuthenticationKeepsTheRequirement() => TestProgram.Invoke(() =>
        {
            File.WriteAllText(Path.Combine(TestProgram.Home, "auth27.rdg"), "<RDCMan programVersion=\"2.7\"><file><server><properties><name>127.0.0.1</name><displayName>rdg-v27-required</displayName></properties>"
                + "<securitySettings inherit=\"None\"><authentication>1</authentication></securitySettings></server></file></RDCMan>");

            Assert.Equal(new[] { "rdg-v27-required" }, ImportFiles("auth27.rdg"));
            Assert.Equal(AuthentificationLevel.Require, ConnectionManager.Connections.Single(c => c.Name == "rdg-v27-required").AuthentificationLevel);
        });

        [Fact]
        public void RdgServerInAGroupWithoutCredentialsTakesTheFilesCredentials() => TestProgram.Invoke(() =>
        {
            File.WriteAllText(Path.Combine(TestProgram.Home, "inherit27.rdg"), "<RDCMan programVersion=\"2.7\"><file><properties><name>Lab</name></properties><logonCredentials inherit=\"None\"><userName>lab-user</userName></logonCredentials>"
                + "<group><properties><name>Web</name></properties><server><properties><name>127.0.0.1</name><displayName>rdg-v27-inherits</displayName></properties></server></group></file></RDCMan>");
            File.WriteAllText(Path.Combine(TestProgram.Home, "inherit.rdg"), "<RDCMan><file><properties><name>Lab</name><logonCredentials inherit=\"None\"><userName>old-user</userName></logonCredentials></properties>"
                + "<group><properties><name>Web</name></properties><server><name>127.0.0.1</name><displayName>rdg-inherits</displayName></server></group></file></RDCMan>");

            Assert.Equal(new[] { "rdg-inherits", "rdg-v27-inherits" }, ImportFiles("inherit27.rdg", "inherit.rdg"));
            Assert.Equal("lab-user", ConnectionManager.Connections.Single(c => c.Name == "rdg-v27-inherits").HostUserName);
            Assert.Equal("old-user", ConnectionManager.Connections.Single(c => c.Name == "rdg-inherits").HostUserName);
        });

        [Fact]
        public void VrbBackupWhoseTextHasNoXmlDeclarationImportsItsEntries() => TestProgram.Invoke(() =>
        {
            var xml = "<vRDConfig><Connections><Connection><Id>2</Id><ConnectionName>vrb-one</ConnectionName><DefaultProtocol>0</DefaultProtocol><ServerName>127.0.0.1</ServerName></Connection></Connections>"
                + "<Folders><Folder><Id>1</Id><Name>Remote</Name></Folder></Folders><IndexTable><Item><Id>2</Id><ParentItemId>1</ParentItemId></Item></IndexTable></vRDConfig>";
            // Encrypted as the backup's password is: AES keyed by the SHA-1 of the padded password.
            var hash = new SHA1Managed().ComputeHash(Encoding.Unicode.GetBytes("backup-pw".PadRight(256, ' ')));
            var aes = new RijndaelManaged { KeySize = 256, IV = hash.Take(16).ToArray(), Key = hash.Concat(hash.Take(12)).ToArray() };
            var plain = Encoding.Unicode.GetBytes(xml);
            var file = Path.Combine(TestProgram.Home, "nodeclaration.vrb");
            File.WriteAllBytes(file, aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));

            Connection[] imported = null;
            ListImported(() => imported = Daldevel.RemoteDesktopManager.Business.Importers.VisionAppVreImporter.Import(file, "backup-pw"));
            Assert.Equal(new[] { "vrb-one" }, imported.Select(c => c.Name));
        });

        [Fact]
        public void ZipEntryNameThatIsNotInTheArchiveReadsAsNull()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
            ZipHelper.CreateZipFileFromString(file, "manifest.json", "{}");
            Assert.Null(ZipHelper.GetFileInZipFile(file, "other.json"));
            File.Delete(file);
        }

        [Fact]
        public void XmlDataSourceOnARoyalTSFileReadsItsEntriesInTheirFolderAndKeepsTheFile() => TestProgram.Invoke(() =>
        {
            // As the data sources window adds it and the main window's list opens it: its master
            // key is asked for at the open, answered with "no master key".
            var file = Path.Combine(TestProgram.Home, "lab.rtsz");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "lab.rtsz"), file, true);
            var original = File.ReadAllBytes(file);
            var dataSource = new XmlConnectionDataSource { Name = "royal", FileName = file };
            var asked = false;
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var window in Gtk.Window.ListToplevels().OfType<Client.Windows.ChangeMasterKeyWindow>().Where(w => w.Visible))
                {
                    asked = true;
                    window.Respond(Gtk.ResponseType.Reject);
                }
                return true;
            });
            var previous = ConnectionManager.DataSource;
            ConnectionManager.ClearLoadedDataSource();
            ConnectionManager.DataSource = dataSource;
            try
            {
                Assert.True(asked);
                Assert.Equal(original, File.ReadAllBytes(file));
                Assert.Contains(ConnectionManager.Connections, c => c.Name == "Lab desktop");
                Assert.True(dataSource.IsReadOnly);
            }
            finally
            {
                GLib.Source.Remove(answer);
                ConnectionManager.DataSource = previous;
                OptionManager.Options.DataSourceList.Remove(dataSource);
            }

            var entries = new XmlConnectionDataSource { FileName = file }.GetConnections();
            var rdp = entries.Single(c => c.Name == "Lab desktop");
            Assert.Equal(ConnectionType.RDPConfigured, rdp.ConnectionType);
            Assert.Equal("Servers", rdp.Group);
            Assert.Equal("127.0.0.1:3390", rdp.Url);
            var ssh = entries.Single(c => c.Name == "Lab shell");
            Assert.Equal(ConnectionType.SSHShell, ssh.ConnectionType);
            Assert.Equal(2222, ssh.Terminal.HostPort);
            Assert.Equal("ci-session-pw", ssh.HostPassword);
            Assert.Contains(entries, c => c.ConnectionType == ConnectionType.Group && c.Name == "Servers" && c.Group == "Servers");
        });

        [Fact]
        public void FilesDroppedOnTheWindowReachTheImportList() => TestProgram.Invoke(() =>
        {
            File.WriteAllText(Path.Combine(TestProgram.Home, "drop.rdg"), "<RDCMan><file><server><name>127.0.0.1</name><displayName>dropped-one</displayName></server></file></RDCMan>");
            var uriList = Gdk.Atom.Intern("text/uri-list", false);
            var clipboard = Gtk.Clipboard.Get(Gdk.Atom.Intern("DROP_TEST", false));
            clipboard.SetWithData(new[] { new Gtk.TargetEntry("text/uri-list", 0, 0) }, (c, data, info) => data.Set(uriList, 8, Encoding.UTF8.GetBytes("file://" + Path.Combine(TestProgram.Home, "drop.rdg") + "\r\n")), c => { });
            var args = new Gtk.DragDataReceivedArgs { Args = new object[] { null, 0, 0, clipboard.WaitForContents(uriList), 0u, 0u } };

            Assert.Equal(new[] { "dropped-one" }, ListImported(() => ImportExportManager.ImportDropppedFiles(null, args)));
            Assert.Contains(ConnectionManager.Connections, c => c.Name == "dropped-one");
        });

        [Fact]
        public void CsvEntryRowsOfOneAlarmBecomeOneEntryWithEachAlarm() => TestProgram.Invoke(() =>
        {
            var result = CsvImportManager.Import(new CsvImportManager.CsvImportSettings
            {
                ConnectionType = GenericCsvImportMode.Entry, CsvPasteValue = "Name,Type\nOffice,Alarm\nOffice,Alarm\n", Delimiter = ",", HasHeader = true,
                ImportMappings = new[] { new CsvImportManager.CsvImportMapping { ImportProperty = ImportProperty.Name, MappingField = "$Name$" }, new CsvImportManager.CsvImportMapping { ImportProperty = ImportProperty.ConnectionType, MappingField = "$Type$" } }
            });

            Assert.Equal(2, Assert.Single(result.Connections).DataEntry.Alarms.Length);
        });

        [Fact]
        public void CsvWithoutAHostColumnImportsNothing() => TestProgram.Invoke(() =>
        {
            File.WriteAllText(Path.Combine(TestProgram.Home, "nohost.csv"), "Name,Address\ncsv-bad,127.0.0.1\n");

            Assert.Empty(ImportFiles("nohost.csv"));
            Assert.DoesNotContain(ConnectionManager.Connections, c => c.Name == "csv-bad");
        });

        [Fact]
        public void CsvRowWithAPortThatIsNotANumberStillImports() => TestProgram.Invoke(() =>
        {
            File.WriteAllText(Path.Combine(TestProgram.Home, "port.csv"), "Name,Host,Port\ncsv-port,127.0.0.1,rdp\n");

            Assert.Equal(new[] { "csv-port" }, ImportFiles("port.csv"));
        });

        [Fact]
        public void CsvTextKeepsAccentsAndUnquotesItsLastField()
        {
            var row = Csv.LoadFromString("Name,Note\ncafé,\"say \"\"hi\"\"\"\n", true).Rows[0];

            Assert.Equal(new[] { "café", "say \"hi\"" }, row.Values);
        }

        [Fact]
        public void HtmlAndCsvExportsWriteTheEntriesUnderThePassword() => TestProgram.Invoke(() =>
        {
            var contact = new Connection { ID = Guid.NewGuid(), Name = "three", ConnectionType = ConnectionType.Contact };
            contact.MetaInformation.ContactPassword = "Secret-123";
            var connections = new[] { Rdp("one", "127.0.0.1"), Rdp("two", "localhost"), contact };
            var html = Path.Combine(TestProgram.Home, "all.html");
            var zip = Path.Combine(TestProgram.Home, "all.zip");

            ImportExportManager.ExportConnectionToHtmlFile(connections, html, "pw1");
            ImportExportManager.ExportConnectionToCsvFile(connections, zip, "pw1");

            Assert.Contains("<span class=\"title-style\">two</span>\n\t\t                <small>RDP configured</small>", File.ReadAllText(html));
            Assert.Contains("<div class=\"data-section--value Host\">localhost</div>", File.ReadAllText(html));
            Assert.Contains("function decryptText(id)", File.ReadAllText(html));
            Assert.DoesNotContain("Secret-123", File.ReadAllText(html));
            Assert.Contains("<button onclick=\"javascript:decryptText(", File.ReadAllText(html));
            using (var archive = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip) { Password = "pw1" })
                Assert.Contains("two", new StreamReader(archive.GetInputStream(archive.GetEntry("all.csv"))).ReadToEnd());
        });

        [Fact]
        public void EachReportRunsThroughItsDescriptorBehindTheEditionGate() => TestProgram.Invoke(() =>
        {
            Assert.False(ActionStateManager.ReportsState.Visible(null, null));
            var credential = new Connection { ID = Guid.NewGuid(), Name = "report-credential", ConnectionType = ConnectionType.Credential };
            var server = Rdp("report-server", "127.0.0.1");
            server.CredentialConnectionID = credential.ID.ToString();
            server.HostPassword = "Secret-123";
            ConnectionManager.AddConnection(ConnectionManager.DataSource, credential);
            ConnectionManager.AddConnection(ConnectionManager.DataSource, server);

            Func<int> viewers = () => EmbeddedViewManager.TabContainer.Children.OfType<Client.Views.Controls.TabPage>().Count(page => page.EmbeddedView is Client.Views.Embedded.EmbeddedReportViewerView);
            var before = viewers();
            foreach (var report in ReportManager.Reports)
                Assert.True(report.Execute(), report.Name);

            Assert.Equal(before + ReportManager.Reports.Length, viewers());
        });

        [Fact]
        public void SecurityGroupsViewOpensWhileTheLocalDataSourceHidesIt() => TestProgram.Invoke(() =>
        {
            var shown = false;
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.Dialog>().Where(d => d.Visible))
                {
                    shown |= dialog.ContentArea.Children.OfType<Client.Views.Management.SecurityGroupsView>().Any();
                    dialog.Respond(Gtk.ResponseType.Close);
                }
                return true;
            });
            try
            {
                Assert.False(ActionStateManager.SecurityGroupsState.Visible(null, null));
                ActionManager.SecurityGroupsManagement();
            }
            finally
            {
                GLib.Source.Remove(answer);
            }

            Assert.True(shown);
        });

        [Fact]
        public void LicencesWindowShowsAndRefusesAnInvalidSerial() => TestProgram.Invoke(() =>
        {
            var shown = false;
            var messages = new System.Collections.Generic.List<string>();
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.Dialog>().Where(d => d.Visible))
                {
                    shown |= dialog.ContentArea.Children.OfType<Client.Views.Management.LicensesView>().Any();
                    if (dialog is Gtk.MessageDialog message)
                        messages.Add(message.Text);
                    dialog.Respond(Gtk.ResponseType.Close);
                }
                return true;
            });
            var license = new DataSourceLicense();
            var window = new Client.Windows.Management.LicenseWindow(SecurityManager.DefaultManager, license, LicenseEditMethod.Manual);
            try
            {
                ActionManager.ManageLicenses();

                var general = typeof(Client.Windows.Management.LicenseWindow).GetField("licenseGeneralSettingsView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
                ((Gtk.Entry)general.GetType().GetField("txtSerial", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(general)).Text = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY";
                typeof(Client.Windows.Management.LicenseWindow).GetMethod("OnOk", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new object[] { null, EventArgs.Empty });
            }
            finally
            {
                GLib.Source.Remove(answer);
                window.Destroy();
            }

            Assert.True(shown);
            Assert.Equal(new[] { Daldevel.RemoteDesktopManager.Properties.MsgResources.LicenseIsNotValid }, messages);
            Assert.Null(license.Serial);
        });

        private static object UpdateManagerValue(string name)
        {
            var type = typeof(ImportExportManager).Assembly.GetType("Daldevel.RemoteDesktopManager.Managers.UpdateManager");
            return type.GetProperty(name, BindingFlags.Static | BindingFlags.Public).GetValue(null);
        }

        [Fact]
        public void UpdateCheckReadsTheFeedTheOptionsNameAndReportsAFailure()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var served = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    new StreamReader(stream).ReadLine();
                    var body = string.Format(ApplicationManager.Descriptor.UpdateProgramVersion, "Web") + "0.0.0.0\r\n";
                    var bytes = Encoding.ASCII.GetBytes($"HTTP/1.0 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}");
                    stream.Write(bytes, 0, bytes.Length);
                }
            });
            served.Start();

            OptionManager.Options.UpdateRepositoryUri = $"http://127.0.0.1:{port}/products.htm";
            TestProgram.Invoke(() => new UpdateService().CheckForUpdate());
            served.Join();
            listener.Stop();
            Assert.Null(UpdateManagerValue("CheckError"));
            Assert.Null(UpdateManagerValue("NewVersion"));

            TestProgram.Invoke(() => new UpdateService().CheckForUpdate());
            Assert.NotNull(UpdateManagerValue("CheckError"));
            Assert.Null(UpdateManagerValue("NewVersion"));
        }

        /// <summary>
        /// An .rdm file given alone on the command line, holding only folders, opens nothing and
        /// gives -1.
        /// </summary>
        [Fact]
        public void CommandLineRdmFileWithNothingToOpenGivesMinusOne() => TestProgram.Invoke(() =>
        {
            var file = Path.Combine(TestProgram.Home, "folders-only.rdm");
            var folders = new[] { "folder-one", "folder-two" }
                .Select(name => new Connection { Name = name, Group = name, ConnectionType = ConnectionType.Group, ID = Guid.NewGuid() })
                .ToArray();
            File.WriteAllText(file, SerializationManager.SaveObjectToString(folders));

            Assert.Equal(-1, ConsoleManager.Run(new[] { file }));
        });

        [Fact]
        public void CommandLineDataSourceIsOpenedByTheStartsSecondPhase() => TestProgram.Invoke(() =>
        {
            var dataSource = ConnectionManager.DataSource;
            try
            {
                Assert.Null(ConsoleManager.Run(new[] { "/datasource:" + dataSource.ID }));
                Assert.Equal(dataSource.ID, AutoOpenManager.DataSourceID);
                ConnectionManager.DataSource = null;

                Daldevel.RemoteDesktopManager.Kernel.Kernel.ApplicationService.InitializePhaseTwo(new string[0]);

                Assert.Equal(dataSource.ID, ConnectionManager.DataSource.ID);
                Assert.True(ConnectionManager.DataSource.Engine.HasRootConnection);
            }
            finally
            {
                AutoOpenManager.DataSourceID = null;
                ConsoleManager.Reset();
                ConnectionManager.DataSource = dataSource;
                ConnectionManager.ClearLoadedDataSource();
                ConnectionManager.LoadConnections(dataSource);
            }
        });

        [Fact]
        public void StartsSecondPhaseLeavesTheTreeOnTheEnginesEntries() => TestProgram.Invoke(() =>
        {
            var entry = new Connection { ConnectionType = ConnectionType.SSHShell, Name = "phase-two", Host = "10.3.0.1" };
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);
            UIManager.FrmMain.RefreshView(false);

            Daldevel.RemoteDesktopManager.Kernel.Kernel.ApplicationService.InitializePhaseTwo(new string[0]);

            var tree = (Client.Views.Controls.ConnectionTreeView)UIManager.FrmMain.TreeSource;
            tree.SelectConnections(new[] { entry });
            Assert.Same(EngineCurrencyManager.DataSourceEngine.FindConnection(entry.ID), tree.CurrentConnection);
        });

        [Fact]
        public void OptionsWindowShowsEachCategoryWithItsPages() => TestProgram.Invoke(() =>
        {
            ActionStateManager.OptionsState.Command(null);

            var window = Gtk.Window.ListToplevels().OfType<Client.Windows.PreferencesWindow>().Single();
            try
            {
                Assert.True(window.Visible);
                var categories = (Gtk.Stack)typeof(Client.Windows.PreferencesWindow).GetField("stkSettingsCategory", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
                var pages = categories.Children.OfType<Client.Views.Preferences.PagedPreferencesView>().ToArray();
                Assert.Equal(7, pages.Length);
                Assert.All(pages, page => Assert.NotEmpty(((Gtk.Stack)typeof(Client.Views.Preferences.PagedPreferencesView).GetField("stkSettings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page)).Children));
            }
            finally
            {
                window.Destroy();
            }
        });

        [Fact]
        public void ApplicationPasswordLocksAndOnlyItUnlocks() => TestProgram.Invoke(() =>
        {
            var lockService = Daldevel.RemoteDesktopManager.Kernel.Kernel.LockService;
            lockService.SaveApplicationLogon("pw123");
            try
            {
                lockService.Lock(false);
                Assert.True(lockService.IsLocked);

                Assert.False(lockService.EnsureApplicationUnlocked("wrong"));
                Assert.True(lockService.IsLocked);
                Assert.True(lockService.EnsureApplicationUnlocked("pw123"));
                Assert.False(lockService.IsLocked);
            }
            finally
            {
                Daldevel.RemoteDesktopManager.Kernel.Kernel.UIService.UnlockUI();
                lockService.ClearApplicationLogon();
            }
        });

        [Fact]
        public void ViewLogOpensTheLogViewOnce() => TestProgram.Invoke(() =>
        {
            ActionStateManager.ViewLogState.Command(null);
            ActionStateManager.ViewLogState.Command(null);

            Assert.Single(EmbeddedViewManager.TabContainer.Children.OfType<Client.Views.Embedded.EmbeddedLogFileView>());
        });

        /// <summary>
        /// An rdm:// link whose value holds an encoded '&' hands the whole value over.
        /// </summary>
        [Fact]
        public void CommandLineLinkKeepsAnEncodedAmpersandInItsValue() => TestProgram.Invoke(() =>
        {
            try
            {
                Assert.Null(ConsoleManager.Run(new[] { "rdm://find?Filter=R%26D" }));
                Assert.Equal("R&D", AutoOpenManager.Filter);
            }
            finally
            {
                AutoOpenManager.Filter = null;
                AutoOpenManager.ConnectionIDs = null;
                AutoOpenManager.DataSourceID = null;
            }
        });
    }
}
