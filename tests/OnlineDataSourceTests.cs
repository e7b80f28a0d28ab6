using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The online data sources over their stand-ins in stubs/ (Dropbox, Google Drive, Hub, Hub
    /// Personal): sign in, save entries, and read them back through a new data source as after a
    /// restart.
    /// </summary>
    [Collection("Gtk")]
    public class OnlineDataSourceTests
    {
        private static Connection NewEntry(string name)
        {
            return new Connection { ID = Guid.NewGuid(), Name = name, ConnectionType = ConnectionType.SSHShell };
        }

        [Fact]
        public void DropboxSignInKeepsEntriesInTheAccountFile() => TestProgram.Invoke(() =>
        {
            var token = DropBoxManager.GetAccessToken();
            var fileName = Guid.NewGuid().ToString("N") + ".xml";
            var dataSource = new DropBoxConnectionDataSource { Mode = DropboxMode.Personal, UserToken = token, FileName = fileName, PromptForMasterKeyPassword = false };
            // As the program saves: into the data source that is open, through its own folder.
            var previous = ConnectionManager.DataSource;
            ConnectionManager.DataSource = dataSource;
            try
            {
                Assert.True(dataSource.SaveConnection(NewEntry("one")));
                Assert.True(dataSource.SaveConnection(NewEntry("two")));
            }
            finally
            {
                ConnectionManager.DataSource = previous;
            }

            var names = new DropBoxConnectionDataSource { Mode = DropboxMode.Personal, UserToken = token, FileName = fileName, PromptForMasterKeyPassword = false }.GetConnections().Select(c => c.Name).ToArray();
            Assert.Contains("one", names);
            Assert.Contains("two", names);
            Assert.False(DropBoxConnectionDataSource.ValidateAccessToken("not-a-token"));
        });

        [Fact]
        public void DropboxAccountModeIsKeptWhenTheSettingsAreReadAgain()
        {
            // A new data source keeps its file in the account; the options, read again after a
            // restart, still point there rather than at a local folder.
            var saved = SerializationManager.SaveObjectToString(new DropBoxConnectionDataSource { FileName = "connections.xml" });
            Assert.Equal(DropboxMode.Online, SerializationManager.LoadObjectFromString<DropBoxConnectionDataSource>(saved, false).Mode);
        }

        [Fact]
        public void GoogleDriveSignInKeepsEntriesInTheDriveFile() => TestProgram.Invoke(() =>
        {
            var (refreshToken, authenticated) = GoogleDriveManager.DoGoogleDriveAuthentication();
            Assert.True(authenticated);
            var fileName = Guid.NewGuid().ToString("N") + ".xml";
            var dataSource = new GoogleDriveConnectionDataSource { Filename = fileName, PromptForMasterKeyPassword = false };
            dataSource.GoogleDriveConnection.RefreshToken = refreshToken;
            Assert.True(dataSource.SaveConnection(NewEntry("one")));
            Assert.True(dataSource.SaveConnection(NewEntry("two")));

            var again = new GoogleDriveConnectionDataSource { Filename = fileName, PromptForMasterKeyPassword = false };
            again.GoogleDriveConnection.RefreshToken = refreshToken;
            var names = again.GetConnections().Select(c => c.Name).ToArray();
            Assert.Contains("one", names);
            Assert.Contains("two", names);
            again.GoogleDriveConnection.RefreshToken = "not-a-token";
            Assert.ThrowsAny<Exception>(() => again.GetConnections());
        });

        /// <summary>
        /// An S3 data source over a loopback S3 endpoint that lists no buckets, answers the
        /// download of its object with the given S3 error (none: the connection drops; empty: an
        /// empty object) and each upload with the given S3 error or success, keeping its request.
        /// </summary>
        private static (System.Net.Sockets.TcpListener, S3ConnectionDataSource, List<string>) S3(string downloadError, string uploadError = null)
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var uploads = new List<string>();
            Task.Run(() =>
            {
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var reader = new StreamReader(client.GetStream());
                        var request = reader.ReadLine();
                        var length = 0;
                        for (var line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                        {
                            length = line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase) ? int.Parse(line.Substring(15)) : length;
                        }
                        reader.ReadBlock(new char[length], 0, length);
                        string status = "200 OK", content = string.Empty;
                        if (request.StartsWith("GET / "))
                        {
                            content = "<ListAllMyBucketsResult><Buckets/></ListAllMyBucketsResult>";
                        }
                        else if (request.StartsWith("GET"))
                        {
                            if (downloadError == null)
                            {
                                continue;
                            }
                            if (downloadError != string.Empty)
                            {
                                status = "404 Not Found";
                                content = "<Error><Code>" + downloadError + "</Code><Message>Not found</Message></Error>";
                            }
                        }
                        else
                        {
                            uploads.Add(request);
                            if (uploadError != null)
                            {
                                status = "403 Forbidden";
                                content = "<Error><Code>" + uploadError + "</Code><Message>Denied</Message></Error>";
                            }
                        }
                        var bytes = System.Text.Encoding.UTF8.GetBytes("HTTP/1.1 " + status + "\r\nConnection: close\r\nContent-Length: " + content.Length + "\r\n\r\n" + content);
                        client.GetStream().Write(bytes, 0, bytes.Length);
                    }
                }
            });
            return (listener, new S3ConnectionDataSource { S3Provider = S3ProviderType.Custom, ServiceURL = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, BucketName = "entries", KeyName = "connections.xml", AccessKeyId = "key", SecretAccessKey = "secret" }, uploads);
        }

        [Fact]
        public void S3SaveWhoseDownloadFailsUploadsNothing() => TestProgram.Invoke(() =>
        {
            // The connection drops at the download; the entries stored stay as they are.
            var (listener, dataSource, uploads) = S3(null);
            try
            {
                var saved = dataSource.SaveConnection(NewEntry("one"));
                Assert.Empty(uploads);
                Assert.False(saved);
            }
            finally
            {
                listener.Stop();
            }
        });

        [Fact]
        public void S3SaveOrDeleteWhoseUploadFailsReportsIt() => TestProgram.Invoke(() =>
        {
            var (listener, dataSource, uploads) = S3(string.Empty, "AccessDenied");
            try
            {
                Assert.False(dataSource.SaveConnection(NewEntry("one")));
                Assert.False(dataSource.DeleteConnection(NewEntry("two")));
                Assert.Equal(2, uploads.Count);
            }
            finally
            {
                listener.Stop();
            }
        });

        [Fact]
        public void S3ObjectNotFoundIsOfferedToBeCreated() => TestProgram.Invoke(() =>
        {
            var (listener, dataSource, uploads) = S3("NoSuchKey");
            var shown = new List<string>();
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.MessageDialog>().Where(d => d.Visible))
                {
                    shown.Add(dialog.Text);
                    dialog.Respond(Gtk.ResponseType.Ok);
                }
                return true;
            });
            Connection[] connections;
            try
            {
                connections = dataSource.GetConnections();
            }
            finally
            {
                GLib.Source.Remove(answer);
                listener.Stop();
            }

            // Answered OK, the object is made empty, and read as no entries.
            Assert.Equal(new[] { Daldevel.RemoteDesktopManager.Properties.MsgResources.S3FileNotFoundDoYouWantUsToCreateIt }, shown);
            Assert.Single(uploads);
            Assert.Empty(connections);
        });

        private static readonly Lazy<string> signInService = new Lazy<string>(() => Stubs.SignIn.SignInService.Start(0));

        /// <summary>
        /// Runs the web sign-in of a new account of the sign-in stand-in (the option points at it):
        /// the "browser" that xdg-open starts first sends a wrong password, whose page is given
        /// back, then the right one.
        /// </summary>
        internal static string SignIn(string userName, Action login)
        {
            var folder = Environment.GetEnvironmentVariable("STUBS_DATA_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Stubs");
            Directory.CreateDirectory(folder);
            var users = File.Exists(Path.Combine(folder, "signin.json")) ? JArray.Parse(File.ReadAllText(Path.Combine(folder, "signin.json"))) : new JArray();
            users.Add(new JObject { ["UserName"] = userName, ["Password"] = "secret" });
            File.WriteAllText(Path.Combine(folder, "signin.json"), users.ToString());

            var bin = Path.Combine(TestProgram.Home, "bin");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"" + bin + "/url\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            File.Delete(Path.Combine(bin, "url"));
            var path = Environment.GetEnvironmentVariable("PATH");
            var authority = OptionManager.Options.DaldevelAccountUrl;
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            OptionManager.Options.DaldevelAccountUrl = signInService.Value;
            var browser = Task.Run(() =>
            {
                while (!File.Exists(Path.Combine(bin, "url")))
                {
                    Thread.Sleep(100);
                }
                var client = new HttpClient();
                var url = File.ReadAllText(Path.Combine(bin, "url")).Trim();
                var code = new Dictionary<string, string> { ["user_code"] = url.Split('=').Last(), ["username"] = userName };
                var refused = client.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string>(code) { ["password"] = "wrong" })).Result.Content.ReadAsStringAsync().Result;
                client.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string>(code) { ["password"] = "secret" })).Wait();
                return refused;
            });
            try
            {
                login();
                return browser.Result;
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                OptionManager.Options.DaldevelAccountUrl = authority;
                OptionManager.Options.RemoveLucidRefreshToken(userName);
            }
        }

        [Fact]
        public void HubSignInOpensTheHubKeyAndKeepsEntriesInItsVaults() => TestProgram.Invoke(() =>
        {
            var userName = "hub-" + Guid.NewGuid().ToString("N");
            var dataSource = new HubConnectionDataSource { UserName = userName, HubHost = "https://" + userName + ".hub.example" };
            // A sign-in asked for from the first one's waiting dialog (as the start's view refresh
            // is) gives no user, and the first one still opens the hub with its own key.
            Exception nested = null;
            GLib.Timeout.Add(100, () => { nested = Record.Exception(() => dataSource.WebAuthentication.Login()); return false; });
            var refused = SignIn(userName, () => dataSource.WebAuthentication.Login());
            Assert.Contains("wrong", refused);
            Assert.IsType<UserCancelConnectionException>(nested);
            Assert.True(dataSource.IsLogged);
            try
            {
                var vault = DaldevelHubDataSourceManager.GetDefaultRepository(dataSource.ID).ID;
                var entry = NewEntry("one");
                Assert.True(DaldevelHubDataSourceManager.SaveConnection(dataSource.ID, vault, entry));
                Assert.True(DaldevelHubDataSourceManager.SaveConnection(dataSource.ID, vault, NewEntry("two")));
                entry.Name = "one renamed";
                Assert.True(DaldevelHubDataSourceManager.SaveConnection(dataSource.ID, vault, entry));

                var names = DaldevelHubDataSourceManager.GetConnections(dataSource.ID, vault).Select(c => c.Name).ToArray();
                Assert.Contains("one renamed", names);
                Assert.Contains("two", names);
                Assert.Single(DaldevelHubDataSourceManager.GetConnectionHistories(dataSource.ID, vault, entry.ID));
                // The hub is kept on disk.
                var hubFile = Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("STUBS_DATA_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Stubs"), "hub"), userName + "*").Single();
                Assert.Contains(entry.ID.ToString(), File.ReadAllText(hubFile));

                // Loaded again and again, the hub keeps its one root: the loaded root is the
                // engine's root, and no new one is made and saved.
                var previous = ConnectionManager.DataSource;
                ConnectionManager.DataSource = dataSource;
                try
                {
                    Assert.True(ConnectionManager.LoadConnections(dataSource));
                    Assert.True(ConnectionManager.LoadConnections(dataSource));
                    Assert.Single(DaldevelHubDataSourceManager.GetConnections(dataSource.ID, vault), c => c.ConnectionType == ConnectionType.Root);
                }
                finally
                {
                    ConnectionManager.DataSource = previous;
                    ConnectionManager.ClearLoadedDataSource();
                    ConnectionManager.LoadConnections(previous);
                }
            }
            finally
            {
                DaldevelHubDataSourceManager.Disconnect(dataSource.ID);
            }
        });

        [Fact]
        public void UserIdOfAnAccountWhoseStoredRefreshTokenIsRevokedIsNull() => TestProgram.Invoke(() =>
        {
            var userName = "revoked-" + Guid.NewGuid().ToString("N");
            var authority = OptionManager.Options.DaldevelAccountUrl;
            OptionManager.Options.DaldevelAccountUrl = signInService.Value;
            OptionManager.Options.AddLucidRefreshToken(userName, "revoked-token");
            try
            {
                var webAuthentication = new Daldevel.RemoteDesktopManager.Business.WebAuthentication.WebAuthentication(CloudManager.CreateAuthenticationContext());
                Assert.Null(webAuthentication.GetUserIDFromUsername(userName));
            }
            finally
            {
                OptionManager.Options.DaldevelAccountUrl = authority;
                OptionManager.Options.RemoveLucidRefreshToken(userName);
            }
        });

        [Fact]
        public void HubBrowseHostShowsARefusedSignInAndListsTheHubsAfterTheRightOne() => TestProgram.Invoke(() =>
        {
            // An online-service account with one Hub, as its stand-in keeps it.
            var email = "rdmo-" + Guid.NewGuid().ToString("N") + "@example.com";
            var file = Path.Combine(Environment.GetEnvironmentVariable("STUBS_DATA_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Stubs"), "rdmo.json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var users = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
            users.Add(new JObject { ["Email"] = email, ["Password"] = "secret", ["Hubs"] = new JArray(new JObject { ["Name"] = "Team", ["Url"] = "https://team.hub.example" }) });
            File.WriteAllText(file, users.ToString());

            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            var view = new Client.Views.DataSources.HubConnectionView(new HubConnectionDataSource(), false);
            ((Gtk.Entry)view.GetType().GetField("txtUsername", flags).GetValue(view)).Text = email;
            // The sign-in prompt, which shows the data source's user name, is answered as its user does.
            void Answer(string password) => GLib.Timeout.Add(100, () =>
            {
                var prompt = Gtk.Window.ListToplevels().OfType<Client.Views.Login.LoginUsernamePasswordView>().FirstOrDefault(w => w.Visible);
                if (prompt == null)
                {
                    return true;
                }
                ((Client.Views.Controls.PasswordEntry)prompt.GetType().GetField("txtPassword", flags).GetValue(prompt)).Password = password;
                prompt.GetType().GetMethod("OnOk", flags).Invoke(prompt, new object[] { null, EventArgs.Empty });
                return false;
            });
            var browse = view.GetType().GetMethod("OnBrowseHost", flags);

            Answer("wrong");
            var refused = Assert.Throws<TargetInvocationException>(() => browse.Invoke(view, new object[] { null, EventArgs.Empty }));
            Assert.Contains("401", refused.InnerException.Message);
            Assert.Null(typeof(UIManager).GetField("waitProgressWindow", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));

            Answer("secret");
            GLib.Timeout.Add(100, () =>
            {
                var select = Gtk.Window.ListToplevels().OfType<Client.Windows.Select.SelectHubDataSourceWindow>().FirstOrDefault(w => w.Visible);
                if (select == null)
                {
                    return true;
                }
                ((Gtk.TreeView)select.GetType().GetField("listHub", flags).GetValue(select)).Selection.SelectPath(new Gtk.TreePath("0"));
                select.Respond(Gtk.ResponseType.Ok);
                return false;
            });
            browse.Invoke(view, new object[] { null, EventArgs.Empty });
            Assert.Equal("https://team.hub.example", ((Gtk.Entry)view.GetType().GetField("txtHost", flags).GetValue(view)).Text);
        });

        [Fact]
        public void PrivateVaultBrowseFillsTheFileNameOnlyFromAChosenDrive() => TestProgram.Invoke(() =>
        {
            // An online-service account with one drive file, as its stand-in keeps it.
            var email = "drive-" + Guid.NewGuid().ToString("N") + "@example.com";
            var file = Path.Combine(Environment.GetEnvironmentVariable("STUBS_DATA_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Stubs"), "rdmo.json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var users = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
            users.Add(new JObject { ["Email"] = email, ["Password"] = "secret" });
            File.WriteAllText(file, users.ToString());
            Directory.CreateDirectory(Daldevel.RemoteDesktopManager.RDMOProxy.OnlineDriveFiles.Folder(email));
            File.WriteAllText(Path.Combine(Daldevel.RemoteDesktopManager.RDMOProxy.OnlineDriveFiles.Folder(email), "Team vault.dod"), string.Empty);
            RDMOManager.Logout(true);

            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            var view = new Client.Views.DataSources.PrivateVaultDataSourceView(new MariaDBConnectionDataSource());
            var filename = (Gtk.Entry)view.GetType().GetField("txtFilename", flags).GetValue(view);
            filename.Text = "Kept.dod";
            // The sign-in prompt, then the drive selector, are answered as their user does: Select
            // with no row chosen, then with the drive's row.
            void Select(string row) => GLib.Timeout.Add(100, () =>
            {
                var prompt = Gtk.Window.ListToplevels().OfType<Client.Views.Login.LoginUsernamePasswordView>().FirstOrDefault(w => w.Visible);
                if (prompt != null)
                {
                    ((Gtk.Entry)prompt.GetType().GetField("txtUsername", flags).GetValue(prompt)).Text = email;
                    ((Client.Views.Controls.PasswordEntry)prompt.GetType().GetField("txtPassword", flags).GetValue(prompt)).Password = "secret";
                    prompt.GetType().GetMethod("OnOk", flags).Invoke(prompt, new object[] { null, EventArgs.Empty });
                }
                var selector = Gtk.Window.ListToplevels().OfType<Client.Windows.Select.OnlineDriveSelectorWindow>().FirstOrDefault(w => w.Visible);
                if (selector == null)
                {
                    return true;
                }
                if (row != null)
                {
                    ((Gtk.TreeView)selector.GetType().GetField("treeView", flags).GetValue(selector)).Selection.SelectPath(new Gtk.TreePath(row));
                }
                ((Gtk.Button)selector.GetType().GetField("butSelect", flags).GetValue(selector)).Click();
                return false;
            });
            var browse = view.GetType().GetMethod("OnFilenameBrowse", flags);

            Select(null);
            browse.Invoke(view, new object[] { null, EventArgs.Empty });
            Assert.Equal("Kept.dod", filename.Text);

            Select("0");
            browse.Invoke(view, new object[] { null, EventArgs.Empty });
            Assert.Equal("Team vault.dod", filename.Text);
        });

        [Fact]
        public void HubMyVaultListsItsEntries() => TestProgram.Invoke(() =>
        {
            var userName = "vault-" + Guid.NewGuid().ToString("N");
            var dataSource = new HubConnectionDataSource { UserName = userName, HubHost = "https://" + userName + ".hub.example" };
            SignIn(userName, () => dataSource.WebAuthentication.Login());
            var previous = ConnectionManager.DataSource;
            ConnectionManager.DataSource = dataSource;
            try
            {
                Assert.True(ConnectionManager.LoadConnections(dataSource));
                var mine = NewEntry("mine");
                Assert.True(PrivateConnectionManager.PrivateDataSource.SaveConnection(mine));

                // As the My vault tab fills its tree, refreshed.
                PrivateConnectionManager.Refresh();
                Assert.Contains(PrivateConnectionManager.Connections, c => c.ID == mine.ID);
            }
            finally
            {
                ConnectionManager.DataSource = previous;
                ConnectionManager.ClearLoadedDataSource();
                ConnectionManager.LoadConnections(previous);
                DaldevelHubDataSourceManager.Disconnect(dataSource.ID);
            }
        });

        [Fact]
        public void HubLastPrivateAttachmentIsTheOneOfItsSubTypeOrNone() => TestProgram.Invoke(() =>
        {
            var userName = "attach-" + Guid.NewGuid().ToString("N");
            var dataSource = new HubConnectionDataSource { UserName = userName, HubHost = "https://" + userName + ".hub.example" };
            SignIn(userName, () => dataSource.WebAuthentication.Login());
            try
            {
                var vault = DaldevelHubDataSourceManager.GetDefaultRepository(dataSource.ID).ID;
                var entry = NewEntry("documented");
                entry.RepositoryID = vault.ToString();
                Assert.True(DaldevelHubDataSourceManager.SaveConnection(dataSource.ID, vault, entry));
                var document = new AttachmentItem { ConnectionID = entry.ID, IsPrivate = true, PrivateSubType = "Document", Title = "notes" };
                DaldevelHubDataSourceManager.SaveAttachment(dataSource.ID, vault, entry.ID, document.ID, document, "notes.txt", new byte[] { 1 });

                Assert.Null(dataSource.Attachment.GetLastPrivateAttachment(entry, "History"));
                Assert.Equal(document.ID, dataSource.Attachment.GetLastPrivateAttachment(entry, "Document").ID);
            }
            finally
            {
                DaldevelHubDataSourceManager.Disconnect(dataSource.ID);
            }
        });

        [Fact]
        public void HubAndHubPersonalDataSourcesAreListedAgainAfterARestart() => TestProgram.Invoke(() =>
        {
            // Added as Data sources > Add saves them, then the options read again as the start does.
            var hub = new HubConnectionDataSource { Name = "hub " + Guid.NewGuid().ToString("N"), UserName = "ann", HubHost = "https://team.hub.example" };
            var personal = new HubPersonalConnectionDataSource { Name = "personal " + Guid.NewGuid().ToString("N"), UserName = "ann" };
            OptionManager.Options.DataSourceList.Add(hub);
            OptionManager.Options.DataSourceList.Add(personal);
            OptionManager.SaveOptions(true);
            try
            {
                OptionManager.LoadOptions();
                Assert.Equal("https://team.hub.example", Assert.IsType<HubConnectionDataSource>(DataSourceManager.DataSources.Single(d => d.ID == hub.ID)).HubHost);
                Assert.Equal(personal.Server, Assert.IsType<HubPersonalConnectionDataSource>(DataSourceManager.DataSources.Single(d => d.ID == personal.ID)).Server);
            }
            finally
            {
                OptionManager.Options.DataSourceList.Where(d => d.ID == hub.ID || d.ID == personal.ID).ToList().ForEach(d => OptionManager.Options.DataSourceList.Remove(d));
                OptionManager.SaveOptions(true);
            }
        });

        [Fact]
        public void HubPersonalSignInOpensTheVaultKeyAndKeepsEntries() => TestProgram.Invoke(() =>
        {
            var userName = "personal-" + Guid.NewGuid().ToString("N");
            var dataSource = new HubPersonalConnectionDataSource { UserName = userName, Server = "https://" + userName + ".personal.example" };
            var refused = SignIn(userName, () => dataSource.WebAuthentication.Login());
            Assert.Contains("wrong", refused);
            try
            {
                Assert.True(DaldevelHubPersonalDataSourceManager.SaveConnection(dataSource.ID, NewEntry("one")));
                Assert.True(DaldevelHubPersonalDataSourceManager.SaveConnection(dataSource.ID, NewEntry("two")));
                var names = DaldevelHubPersonalDataSourceManager.GetConnections(dataSource.ID).Select(c => c.Name).ToArray();
                Assert.Contains("one", names);
                Assert.Contains("two", names);
            }
            finally
            {
                DaldevelHubPersonalDataSourceManager.Disconnect(dataSource.ID);
            }
        });
    }
}
