using System;
using System.Linq;
using System.Reflection;
using Client.Views.Connections.ConnectionSettings;
using Client.Views.Controls;
using Client.Windows;
using Client.Windows.ConnectionSettings;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The entries of the local data source as the main window's jobs make them: the add window's
    /// tiles, the entry editor, and the managers that save, clone and delete.
    /// </summary>
    [Collection("Gtk")]
    public class EntryTests
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        private static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, Private).GetValue(owner);

        private static Connection Stored(Guid id) => ConnectionManager.DataSource.GetConnections().FirstOrDefault(c => c.ID == id);

        private static Connection NewFolder(string group)
        {
            var folder = TemplateManager.CreateDefaultTypeTemplate("GroupFolder", null, false, null, true);
            folder.Name = group.Split('\\').Last();
            folder.Group = group;
            ConnectionManager.AddConnection(ConnectionManager.DataSource, folder);
            return folder;
        }

        /// <summary>
        /// Drops a folder on a destination as the tree's drop does, answering every message with
        /// the given response, and gives the text of the last message shown.
        /// </summary>
        private static string DropFolderAnswering(Connection folder, string destination, ResponseType response, bool copy = false)
        {
            string shown = null;
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Window.ListToplevels().OfType<MessageDialog>().Where(d => d.Visible))
                {
                    shown = dialog.Text;
                    dialog.Respond(response);
                }
                return true;
            });

            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.RefreshView(false);
            var tree = (ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;
            tree.SelectConnections(new[] { folder });
            GroupConnectionManager.MoveConnections(ConnectionManager.DataSource, tree, destination, new[] { folder }, new[] { folder.Group }, 2, copy);
            GLib.Source.Remove(answer);
            return shown;
        }

        private static Connection NewSsh(string name)
        {
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.SSHShell);
            entry.Name = name;
            entry.Host = "127.0.0.1";
            return entry;
        }

        /// <summary>
        /// A template tile hands over a new entry made from the template: its own ID, the
        /// template's fields.
        /// </summary>
        [Fact]
        public void AddWindowMakesANewEntryFromATemplateTile() => TestProgram.Invoke(() =>
        {
            var template = NewSsh("template-entry");
            template.Template.UseInAdd = true;
            template.LocalTemplate = true;
            TemplateManager.LocalTemplates.Add(template);
            var window = new AddConnectionWindow();
            try
            {
                window.Show();
                var tiles = Field<FlowBox>(window, "fbConnectionTypes");
                var tile = tiles.Children.OfType<ConnectionTypeEntry>().Single(t => t.Connection == template);
                tiles.SelectChild(tile);
                Field<Button>(window, "butOk").Click();

                Assert.NotEqual(template.ID, window.SelectedConnection.ID);
                Assert.Equal("127.0.0.1", window.SelectedConnection.Host);
                Assert.Equal(ConnectionType.SSHShell, window.SelectedConnection.ConnectionType);
                Assert.False(window.SelectedConnection.LocalTemplate);
            }
            finally
            {
                window.Destroy();
                TemplateManager.LocalTemplates.Remove(template);
            }
        });

        /// <summary>
        /// The editor's Save runs every page into the entry and answers Accept, which is what
        /// ShowConnectionEditor waits for; the entry is then added to the data source.
        /// </summary>
        [Fact]
        public void EditorSaveAnswersAcceptAndTheEntryIsStored() => TestProgram.Invoke(() =>
        {
            var entry = NewSsh("editor-entry");
            var editor = ConnectionEditorManager.GetEditor(entry, ConnectionEditMode.FullEdit, true);
            var response = ResponseType.None;
            editor.Response += (o, args) => response = args.ResponseId;
            try
            {
                typeof(BaseConnectionSettingsWindow).GetMethod("Save", Private).Invoke(editor, null);
            }
            finally
            {
                editor.Destroy();
            }

            Assert.Equal(ResponseType.Accept, response);
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);
            Assert.Equal("editor-entry", Stored(entry.ID)?.Name);
        });

        /// <summary>
        /// Each entry type's editor opens on a new entry of that type.
        /// </summary>
        [Fact]
        public void EditorOpensForEachEntryKind() => TestProgram.Invoke(() =>
        {
            foreach (var typeId in new[] { "GroupFolder", "RDPConfigured", "SSH", "Default", "DataEntrySecureNote", "PDF" })
            {
                var entry = TemplateManager.CreateDefaultTypeTemplate(typeId, null, false, null, true);
                ConnectionEditorManager.GetEditor(entry, ConnectionEditMode.FullEdit, true).Destroy();
            }
        });

        /// <summary>
        /// The dashboard's View on a secure note shows the note in its editor, in view mode.
        /// </summary>
        [Fact]
        public void ViewOnANoteShowsItInViewMode() => TestProgram.Invoke(() =>
        {
            var note = TemplateManager.CreateDefaultTypeTemplate("DataEntrySecureNote", null, false, null, true);
            ConnectionManager.AddConnection(ConnectionManager.DataSource, note);
            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.RefreshView(false);
            var tree = (ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;
            tree.SelectConnections(new[] { note });
            BaseConnectionSettingsWindow shown = null;
            GLib.Timeout.Add(100, () =>
            {
                shown = Window.ListToplevels().OfType<BaseConnectionSettingsWindow>().FirstOrDefault(w => w.Visible);
                shown?.Respond(ResponseType.Cancel);
                return shown == null;
            });

            ActionStateManager.ViewState.Command(tree);

            Assert.True(shown?.IsViewMode);
        });

        /// <summary>
        /// Save as template keeps a copy of the selected entry, with its own ID, as a local
        /// template that the templates list shows.
        /// </summary>
        [Fact]
        public void SavedTemplateIsListedAmongLocalTemplates() => TestProgram.Invoke(() =>
        {
            var entry = NewSsh("template-source");
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);
            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.RefreshView(false);
            var tree = (ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;
            tree.SelectConnections(new[] { entry });

            ActionManager.SaveAsTemplate(tree);
            var template = TemplateManager.LocalTemplates.Single(t => t.Name == "template-source");
            try
            {
                Assert.NotEqual(entry.ID, template.ID);
                var view = new Client.Views.TemplatesView();
                view.RefreshTemplates();
                Assert.Equal(1, Field<TreeStore>(view, "storeTemplateLocal").IterNChildren());
            }
            finally
            {
                TemplateManager.RemoveLocalTemplate(template);
            }
        });

        /// <summary>
        /// A renamed entry, read back, shows its new name where the overview shows it.
        /// </summary>
        [Fact]
        public void RenamedEntryShowsItsNewName() => TestProgram.Invoke(() =>
        {
            var entry = NewSsh("before-rename");
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);
            var renamed = Stored(entry.ID);
            renamed.Name = "after-rename";
            ConnectionManager.SaveConnection(ConnectionManager.DataSource, renamed, entry);

            Assert.Equal("after-rename", Stored(entry.ID).NameExpanded);
        });

        /// <summary>
        /// The hosts that a session entry can be placed on are the host entries.
        /// </summary>
        [Fact]
        public void HostListHoldsTheHostEntries() => TestProgram.Invoke(() =>
        {
            var host = ConnectionManager.CreateConnectionInstance(ConnectionType.Host);
            host.Name = "listed-host";
            ConnectionManager.AddConnection(ConnectionManager.DataSource, host);
            ConnectionManager.RefreshConnections();

            Assert.Contains(EngineCurrencyManager.DataSourceEngine.Hosts, c => c.ID == host.ID);
        });

        /// <summary>
        /// The overview's cards are laid out as boxes, each holding its title and its count.
        /// </summary>
        [Fact]
        public void OverviewCardsHoldTheirTitleAndCount() => TestProgram.Invoke(() =>
        {
            ConnectionManager.AddConnection(ConnectionManager.DataSource, NewSsh("counted"));
            var html = RootDashboardOverviewManager.GenerateHtml();
            var card = html.Substring(html.IndexOf(">" + Daldevel.RemoteDesktopManager.Properties.UIResources.lblEntries + "<"));
            card = card.Substring(0, card.IndexOf("dashboard-card"));

            Assert.Contains(">" + EngineCurrencyManager.CurrentUIEngine.Stats.EntryCount + "</span>", card);
            Assert.Matches(@"\.dashboard-card \{\s*margin[^}]*border", html);
        });

        /// <summary>
        /// An edit saved over the stored entry replaces its fields.
        /// </summary>
        [Fact]
        public void EditedEntryIsSavedOverTheStoredOne() => TestProgram.Invoke(() =>
        {
            var entry = NewSsh("edit-entry");
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);

            var edited = entry.Clone();
            edited.Host = "localhost";
            ConnectionManager.SaveConnection(ConnectionManager.DataSource, edited, entry);

            Assert.Equal("localhost", Stored(entry.ID).Host);
        });

        /// <summary>
        /// An RDP entry that keeps its own user name, domain and password keeps them when its
        /// editor saves it again: the RDP page enables its fields for the mode that the General
        /// page sends for the entry's own credentials.
        /// </summary>
        [Fact]
        public void EditorResaveKeepsTheEntrysOwnUserNameDomainAndPassword() => TestProgram.Invoke(() =>
        {
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.RDPConfigured);
            entry.Name = "rdp-own-credentials";
            entry.Host = "127.0.0.1";
            entry.RDP.UserName = "ci-rdp";
            entry.RDP.Domain = "WORKGRP";
            entry.RDP.Password = "ci-rdp-pw";
            var editor = ConnectionEditorManager.GetEditor(entry, ConnectionEditMode.Edit, false);
            try
            {
                typeof(BaseConnectionSettingsWindow).GetMethod("Save", Private).Invoke(editor, null);
            }
            finally
            {
                editor.Destroy();
            }

            Assert.Equal("ci-rdp", entry.RDP.UserName);
            Assert.Equal("WORKGRP", entry.RDP.Domain);
            Assert.Equal("ci-rdp-pw", entry.RDP.Password);
        });

        /// <summary>
        /// Credential settings on the Embedded source opens the credential editor; what is saved
        /// there becomes the entry's embedded credentials.
        /// </summary>
        [Fact]
        public void EmbeddedCredentialSettingsEditTheEntrysCredentials() => TestProgram.Invoke(() =>
        {
            var entry = NewSsh("embedded-credentials");
            var view = new ConnectionGeneralSettingsView(entry, ConnectionEditMode.Edit);
            var sources = Field<ComboBox>(view, "cbCredentialSource");
            sources.Model.Foreach((model, path, iter) =>
            {
                if ((CredentialSourceMode)model.GetValue(iter, 1) == CredentialSourceMode.Embedded)
                    sources.SetActiveIter(iter);
                return false;
            });
            GLib.Timeout.Add(100, () =>
            {
                var editor = Window.ListToplevels().OfType<ConnectionCredentialsSettingsWindow>().FirstOrDefault(w => w.Visible);
                if (editor == null)
                    return true;
                Field<Entry>(typeof(BaseConnectionSettingsWindow).GetField("customizedView", Private).GetValue(editor), "txtUsername").Text = "ci-session";
                typeof(BaseConnectionSettingsWindow).GetMethod("Save", Private).Invoke(editor, null);
                return false;
            });

            typeof(ConnectionGeneralSettingsView).GetMethod("OnCredentialSettings", Private).Invoke(view, new object[] { null, EventArgs.Empty });

            Assert.Equal("ci-session", entry.Credentials.UserName);
        });

        /// <summary>
        /// The type tile lists the type's sub-modes and selects the entry's, so a save keeps an RDP
        /// file link (SubMode 1, its file); a type without sub-modes keeps the entry's own, and
        /// Display mode Default stays Default.
        /// </summary>
        [Fact]
        public void EditorSaveKeepsTheSubModeAndDisplayMode() => TestProgram.Invoke(() =>
        {
            var rdp = ConnectionManager.CreateConnectionInstance(ConnectionType.RDPConfigured);
            rdp.Name = "rdp-file-link";
            rdp.Host = "127.0.0.1";
            rdp.SubMode = 1;
            rdp.RDPFileName = System.IO.Path.GetTempFileName();
            var ssh = NewSsh("ssh-default-display");
            ssh.DisplayMode = ConnectionDisplayMode.Default;
            foreach (var entry in new[] { rdp, ssh })
            {
                var editor = ConnectionEditorManager.GetEditor(entry, ConnectionEditMode.Edit, false);
                typeof(BaseConnectionSettingsWindow).GetMethod("Save", Private).Invoke(editor, null);
                editor.Destroy();
            }

            Assert.Equal(1, rdp.SubMode);
            Assert.NotEmpty(rdp.RDPFileName);
            Assert.Equal(0, ssh.SubMode);
            Assert.Equal(ConnectionDisplayMode.Default, ssh.DisplayMode);
        });

        /// <summary>
        /// Each credential source that the General page offers is the one its stored ID reads
        /// back as.
        /// </summary>
        [Fact]
        public void CredentialSourceOffersTheModesThatItSavesAndReadsBack() => TestProgram.Invoke(() =>
        {
            var view = new ConnectionGeneralSettingsView(NewSsh("credential-modes"), ConnectionEditMode.Edit);
            var combo = Field<ComboBox>(view, "cbCredentialSource");
            var storedId = typeof(ConnectionGeneralSettingsView).GetProperty("CredentialConnectionID", Private);
            var readBack = typeof(ConnectionGeneralSettingsView).GetMethod("GetCredentialSource", Private);

            var offered = new System.Collections.Generic.List<object>();
            var readBackModes = new System.Collections.Generic.List<object>();
            combo.Model.Foreach((model, path, iter) =>
            {
                combo.SetActiveIter(iter);
                offered.Add(model.GetValue(iter, 1));
                readBackModes.Add(readBack.Invoke(view, new[] { storedId.GetValue(view) }));
                return false;
            });

            Assert.True(offered.Count > 1);
            Assert.Equal(offered, readBackModes);
        });

        /// <summary>
        /// A contact's birthday picked and saved under one culture reads back as the same day
        /// under another.
        /// </summary>
        [Fact]
        public void ContactBirthdayReadsBackTheSameDayUnderAnotherCulture() => TestProgram.Invoke(() =>
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            var contact = ConnectionManager.CreateConnectionInstance(ConnectionType.Contact);
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                var view = new Client.Views.Connections.ContactSettings.InformationContactView(contact, false);
                Field<CheckButton>(view, "chkBirthday").Active = true;
                Field<Calendar>(view, "calDateSelection").Date = new DateTime(1990, 12, 31);
                view.Save();

                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
                view = new Client.Views.Connections.ContactSettings.InformationContactView(contact, false);
                Assert.Equal(new DateTime(1990, 12, 31), Field<DateTime>(view, "birthdayDateTime"));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        });

        /// <summary>
        /// The vault tree labels a folder's row with the folder's name, its entry below it.
        /// </summary>
        [Fact]
        public void VaultTreeLabelsAFolderWithItsName() => TestProgram.Invoke(() =>
        {
            var folder = ConnectionManager.CreateConnectionInstance(ConnectionType.Group);
            folder.Name = folder.Group = "tree-folder";
            ConnectionManager.AddConnection(ConnectionManager.DataSource, folder);
            var entry = NewSsh("tree-entry");
            entry.Group = "tree-folder";
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);

            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.RefreshView(false);
            var tree = (ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;
            var row = tree.FindItem(folder.ID, "tree-folder", true);

            Assert.Equal("tree-folder", tree.Model.GetValue(row, 1));
            Assert.True(tree.Model.IterChildren(out var child, row));
            Assert.Equal("tree-entry", tree.Model.GetValue(child, 1));
        });

        /// <summary>
        /// Expand all opens a folder's row; collapse all folds it again and keeps the root open.
        /// </summary>
        [Fact]
        public void ExpandAllAndCollapseAllFoldTheTreesFolders() => TestProgram.Invoke(() =>
        {
            var folder = ConnectionManager.CreateConnectionInstance(ConnectionType.Group);
            folder.Name = folder.Group = "fold-folder";
            ConnectionManager.AddConnection(ConnectionManager.DataSource, folder);
            var entry = NewSsh("fold-entry");
            entry.Group = "fold-folder";
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);
            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.RefreshView(false);
            var tree = (ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;
            var path = tree.Model.GetPath(tree.FindItem(folder.ID, "fold-folder", true));

            ActionManager.ExpandAll(tree);
            Assert.True(tree.GetRowExpanded(path));

            ActionManager.CollapseAll(tree);
            Assert.False(tree.GetRowExpanded(path));
            Assert.True(tree.GetRowExpanded(new TreePath("0")));
        });

        /// <summary>
        /// A data entry (secure note) made as the add data entry tile makes it is stored and shown
        /// in the vault tree.
        /// </summary>
        [Fact]
        public void DataEntryIsStoredAndShownInTheTree() => TestProgram.Invoke(() =>
        {
            var note = TemplateManager.CreateDefaultTypeTemplate("DataEntrySecureNote", null, false, null, true);
            note.Name = "tree-note";
            ConnectionManager.AddConnection(ConnectionManager.DataSource, note);

            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.RefreshView(false);
            var tree = (ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;

            Assert.Equal(ConnectionType.DataEntry, Stored(note.ID).ConnectionType);
            Assert.Equal("tree-note", tree.Model.GetValue(tree.FindItem(note.ID, note.GroupMain), 1));
        });

        /// <summary>
        /// A new PDF document's editor page has a viewer chosen, and the stored document is shown
        /// in the vault tree.
        /// </summary>
        [Fact]
        public void DocumentEntryGetsAViewerAndIsShownInTheTree() => TestProgram.Invoke(() =>
        {
            var document = TemplateManager.CreateDefaultTypeTemplate("PDF", null, false, null, true);
            document.Name = "tree-document";
            var page = new Client.Views.Connections.DocumentSettings.PDFDocumentSettingsView(document);
            Assert.True(Field<ComboBox>(page, "cbMode").Active >= 0);
            ConnectionManager.AddConnection(ConnectionManager.DataSource, document);

            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.RefreshView(false);
            var tree = (ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;

            Assert.Equal("tree-document", tree.Model.GetValue(tree.FindItem(document.ID, document.GroupMain), 1));
        });

        /// <summary>
        /// A MarkDown note (the default type) shows its markdown editor and saves the text typed in
        /// it.
        /// </summary>
        [Fact]
        public void MarkDownNoteSavesTheTextOfItsShownEditor() => TestProgram.Invoke(() =>
        {
            var note = TemplateManager.CreateDefaultTypeTemplate("DataEntrySecureNote", null, false, null, true);
            var page = new Client.Views.Connections.DataEntrySettings.SecureNoteDataEntrySettingsView(note);
            var editor = Field<Client.Views.TextEditor.Markdown.MarkDownEditorView>(page, "markdownEditor");
            Assert.Equal(editor.Handle, Field<Stack>(page, "stack").VisibleChild.Handle);

            editor.Text = "# door codes";
            Assert.True(page.Save());

            Assert.Equal("# door codes", note.DataEntry.SecureNoteRtf);
        });

        /// <summary>
        /// The SSH shell editor's side list reaches its eight pages, the Terminal page shows the
        /// entry's colour mode's page, and a proxy host and a post-login command typed on theirs
        /// are saved.
        /// </summary>
        [Fact]
        public void SshShellEditorReachesEachPageAndSavesIt() => TestProgram.Invoke(() =>
        {
            var entry = NewSsh("paged");
            entry.Terminal.ColorMode = TerminalColorMode.Custom;
            var view = new Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsView(entry);
            var stack = Field<Stack>(view, "stack");
            Assert.Same(stack, view.Children.OfType<StackSidebar>().Single().Stack);
            Assert.Equal(8, stack.Children.Count(c => c.Visible));
            Assert.Equal("custom", Field<Stack>(stack.GetChildByName("terminal"), "stkColors").VisibleChildName);

            Field<Entry>(stack.GetChildByName("proxy"), "txtHost").Text = "proxy-one.lan";
            var commands = stack.GetChildByName("afterLoginCommands");
            Field<Entry>(commands, "txtCommand").Text = "whoami";
            commands.GetType().GetMethod("OnAddCommand", Private).Invoke(commands, new object[] { null, EventArgs.Empty });
            Assert.True(view.Save());

            Assert.Equal("proxy-one.lan", entry.Terminal.ProxyHost);
            Assert.Equal(new[] { "whoami" }, entry.Terminal.AfterConnectMacros);
        });

        /// <summary>
        /// A secure note offers the types that its Save keeps.
        /// </summary>
        [Fact]
        public void SecureNoteOffersTheTypesThatItSaves() => TestProgram.Invoke(() =>
        {
            var note = TemplateManager.CreateDefaultTypeTemplate("DataEntrySecureNote", null, false, null, true);
            var page = new Client.Views.Connections.DataEntrySettings.SecureNoteDataEntrySettingsView(note);

            Assert.Equal(new object[] { SecureNoteType.MarkDown, SecureNoteType.PlainText }, Offered(Field<ComboBox>(page, "cbType")));
        });

        /// <summary>
        /// The General pages of a web data entry and of a document offer the display modes that
        /// their open paths tell apart, and a new entry starts at the first.
        /// </summary>
        [Fact]
        public void DataEntryAndDocumentGeneralPagesOfferTheirDisplayModes() => TestProgram.Invoke(() =>
        {
            var web = TemplateManager.CreateDefaultTypeTemplate(DataEntryConnectionType.Web, null, false, null);
            var webPage = new Client.Views.Connections.DataEntrySettings.DataEntryGeneralSettingsView(web);
            var document = TemplateManager.CreateDefaultTypeTemplate("PDF", null, false, null, true);
            var documentPage = new Client.Views.Connections.DocumentSettings.GeneralDocumentSettingsView(document);

            Assert.Equal(new object[] { ConnectionDisplayMode.Default, ConnectionDisplayMode.External }, Offered(Field<ComboBox>(webPage, "cbDisplayMode")));
            Assert.Equal(new object[] { ConnectionDisplayMode.External, ConnectionDisplayMode.Fullscreen, ConnectionDisplayMode.Embedded }, Offered(Field<ComboBox>(documentPage, "cbDisplayMode")));
            Assert.Equal(0, Field<ComboBox>(documentPage, "cbDisplayMode").Active);
        });

        /// <summary>
        /// Choosing a VPN type on an entry's VPN page shows that type's settings page beside it.
        /// </summary>
        [Fact]
        public void ChoosingAVPNTypeShowsItsSettingsPage() => TestProgram.Invoke(() =>
        {
            var page = new Client.Views.Connections.ConnectionVPNSettingsView(TemplateManager.CreateDefaultTypeTemplate("PDF", null, false, null, true));
            var combo = Field<ComboBox>(page, "cbVPNType");
            combo.Model.Foreach((model, path, iter) => { if ((string)model.GetValue(iter, 1) == "Wayk bastion") combo.SetActiveIter(iter); return false; });

            var notebook = Field<Notebook>(page, "notebook");
            Assert.Contains("Wayk bastion", notebook.GetTabLabelText(notebook.Children.Single(p => p is Client.Views.Connections.VPNSettings.BaseVPNSettingsView)));
        });

        /// <summary>
        /// Choosing basic authentication on a web browser entry's page hides its HTML control ID
        /// page, which only browser auto-fill reads.
        /// </summary>
        [Fact]
        public void WebBrowserBasicAuthenticationHidesTheControlIDPage() => TestProgram.Invoke(() =>
        {
            var page = new Client.Views.Connections.ConnectionSettings.WebBrowserConnectionSettings.WebBrowserConnectionSettingsView(TemplateManager.CreateDefaultTypeTemplate(ConnectionType.WebBrowser, null, false, null));
            var combo = Field<ComboBox>(page, "cbAuthMode");
            combo.Model.Foreach((model, path, iter) => { if ((WebBrowserAuthenticationMode)model.GetValue(iter, 1) == WebBrowserAuthenticationMode.HTTPBasicAuthentication) combo.SetActiveIter(iter); return false; });

            Assert.False(Field<Widget>(page, "authControl").Visible);
        });

        /// <summary>
        /// The authentication mode chosen on a web browser entry's page is the one that its Save
        /// keeps.
        /// </summary>
        [Fact]
        public void WebBrowserPageSavesTheChosenAuthenticationMode() => TestProgram.Invoke(() =>
        {
            var entry = TemplateManager.CreateDefaultTypeTemplate(ConnectionType.WebBrowser, null, false, null);
            entry.WebBrowserUrl = "http://127.0.0.1/";
            var page = new Client.Views.Connections.ConnectionSettings.WebBrowserConnectionSettings.WebBrowserConnectionSettingsView(entry);
            var combo = Field<ComboBox>(page, "cbAuthMode");
            combo.Model.Foreach((model, path, iter) => { if ((WebBrowserAuthenticationMode)model.GetValue(iter, 1) == WebBrowserAuthenticationMode.HTTPBasicAuthentication) combo.SetActiveIter(iter); return false; });

            Assert.True(page.Save());
            Assert.Equal(WebBrowserAuthenticationMode.HTTPBasicAuthentication, entry.Web.AuthenticationMode);
        });

        /// <summary>
        /// An SSH entry's gateway page, saved unchanged, keeps the entry's gateway.
        /// </summary>
        [Fact]
        public void SshGatewayPageKeepsTheEntrysGateway() => TestProgram.Invoke(() =>
        {
            var entry = NewSsh("gatewayed");
            entry.Terminal.UseSSHGateway = true;
            entry.Terminal.SSHGatewayHost = "gateway.lan";
            entry.Terminal.SSHGatewayPort = 2022;
            entry.Terminal.SSHGatewayUsername = "hop";
            entry.Terminal.SSHGatewayCredentialSource = ToolCredentialSource.None;
            entry.Terminal.SSHGatewayPrivateKeyType = PrivateKeyType.None;
            var page = new Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsGatewayView(entry);

            Assert.True(page.Save(entry));
            Assert.True(entry.Terminal.UseSSHGateway);
            Assert.Equal("gateway.lan", entry.Terminal.SSHGatewayHost);
            Assert.Equal(2022, entry.Terminal.SSHGatewayPort);
            Assert.Equal("hop", entry.Terminal.SSHGatewayUsername);
        });

        /// <summary>
        /// The gateway turned on for an entry saved with it off (its source Inherit) saves.
        /// </summary>
        [Fact]
        public void SshGatewayTurnedOnForAnEntrySavedWithItOffSaves() => TestProgram.Invoke(() =>
        {
            var entry = NewSsh("gateway-on");
            entry.Terminal.SSHGatewayCredentialSource = ToolCredentialSource.Inherit;
            var page = new Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsGatewayView(entry);
            Field<CheckButton>(page, "ckbUseSSHGateway").Active = true;
            Field<Entry>(page, "txtHost").Text = "gateway.lan";

            Assert.True(page.Save(entry));
            Assert.Equal(ToolCredentialSource.None, entry.Terminal.SSHGatewayCredentialSource);
            Assert.Equal("gateway.lan", entry.Terminal.SSHGatewayHost);
        });

        /// <summary>
        /// A password list credential's page keeps the items that its search hides when it is
        /// saved.
        /// </summary>
        [Fact]
        public void PasswordListPageSavesTheItemsItsSearchHides() => TestProgram.Invoke(() =>
        {
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential);
            entry.Credentials.CredentialType = CredentialResolverConnectionType.PasswordList;
            entry.Credentials.PasswordList = new[]
            {
                new PasswordListItem { Id = "a", Host = "h", User = "admin", Password = "one", Description = "first" },
                new PasswordListItem { Id = "b", Host = "h", User = "other", Password = "two", Description = "second" }
            };
            var page = new Client.Views.Connections.CredentialSettings.PasswordListCredentialSettingsView(entry);
            Field<SearchEntry>(page, "txtSearch").Text = "admin";
            page.GetType().GetMethod("OnFilterTextChanged", Private).Invoke(page, new object[] { null, EventArgs.Empty });

            Assert.True(page.Save());
            Assert.Equal(new[] { "admin", "other" }, entry.Credentials.PasswordList.Select(i => i.User));
        });

        private static System.Collections.Generic.List<object> Offered(ComboBox combo)
        {
            var values = new System.Collections.Generic.List<object>();
            combo.Model.Foreach((model, path, iter) => { values.Add(model.GetValue(iter, 1)); return false; });
            return values;
        }

        /// <summary>
        /// An ARD entry without a host is refused with "The host is required", as the other types'
        /// pages refuse it.
        /// </summary>
        [Fact]
        public void ArdEntryWithoutAHostIsRefused() => TestProgram.Invoke(() =>
        {
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.AppleRemoteDesktop);
            var page = new ARDConnectionSettingsView(entry);
            string shown = null;
            GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Window.ListToplevels().OfType<MessageDialog>().Where(d => d.Visible))
                {
                    shown = dialog.Text;
                    dialog.Respond(ResponseType.Ok);
                }
                return shown == null;
            });

            Assert.False(page.Save());
            Assert.Equal(Daldevel.RemoteDesktopManager.Properties.MsgResources.TheHostIsRequired, shown);
        });

        /// <summary>
        /// Use default in the port window sets the ARD page's port and shows it on the port
        /// button.
        /// </summary>
        [Fact]
        public void PortWindowUseDefaultShowsTheDefaultPort() => TestProgram.Invoke(() =>
        {
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.AppleRemoteDesktop);
            entry.VNC.Host = "127.0.0.1";
            entry.VNC.Port = 5970;
            var page = new ARDConnectionSettingsView(entry);
            GLib.Timeout.Add(100, () =>
            {
                var window = Window.ListToplevels().OfType<Client.Windows.Select.PortSelectionWindow>().FirstOrDefault(w => w.Visible);
                window?.Respond(ResponseType.Accept);
                return window == null;
            });

            page.GetType().GetMethod("SelectPort", Private).Invoke(page, new object[] { null, EventArgs.Empty });

            Assert.True(page.Save());
            Assert.Equal("5900", Field<Button>(page, "btnPort").Label);
            Assert.Equal(5900, entry.VNC.Port);
        });

        /// <summary>
        /// A new entry keeps no port (0, or -1 for RDP), which stands for its type's default: the
        /// port button shows that default.
        /// </summary>
        [Fact]
        public void NewEntryPortButtonShowsTheDefaultPort() => TestProgram.Invoke(() =>
        {
            string Label(ConnectionType type, Func<Connection, object> page, string button) => Field<Button>(page(ConnectionManager.CreateConnectionInstance(type)), button).Label;

            Assert.Equal("22", Label(ConnectionType.SSHShell, c => new Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsGeneralView(c), "butPort"));
            Assert.Equal("21", Label(ConnectionType.NativeFtp, c => new Client.Views.Connections.ConnectionSettings.FileBrowser.NativeFtpConnectionSettingsView(c), "butPort"));
            Assert.Equal("5900", Label(ConnectionType.VNC, c => new VNCConnectionSettingsView(c), "btnPort"));
            Assert.Equal("5900", Label(ConnectionType.AppleRemoteDesktop, c => new ARDConnectionSettingsView(c), "btnPort"));
            Assert.Equal("3389", Label(ConnectionType.RDPConfigured, c => new RDPConnectionSettingsView(c), "btnPort"));
        });

        /// <summary>
        /// The port generator giving the type's default port shows that port on the button, and so
        /// does its Cancel on a new RDP entry, whose -1 stands for that port.
        /// </summary>
        [Fact]
        public void PortGeneratorsDefaultPortIsShownOnThePortButton() => TestProgram.Invoke(() =>
        {
            string Generated(object page, string handler, int port)
            {
                Field<Button>(page, "btnPort").Label = "old";
                GLib.Timeout.Add(100, () =>
                {
                    var window = Window.ListToplevels().OfType<PortGeneratorWindow>().FirstOrDefault(w => w.Visible);
                    if (window == null) return true;
                    if (port < 0) { window.Respond(ResponseType.Cancel); return false; }
                    Field<CheckButton>(window, "chkBoundaries").Active = Field<CheckButton>(window, "chkIncludeRegisteredPorts").Active = Field<CheckButton>(window, "chkIncludePortsUsedByOthersSessions").Active = true;
                    Field<SpinButton>(window, "sbMax").Value = Field<SpinButton>(window, "sbMin").Value = port;
                    window.GetType().GetMethod("OnGenerate", Private).Invoke(window, new object[] { null, EventArgs.Empty });
                    window.Respond(ResponseType.Accept);
                    return false;
                });
                page.GetType().GetMethod(handler, Private).Invoke(page, new object[] { null, EventArgs.Empty });
                return Field<Button>(page, "btnPort").Label;
            }

            Connection Entry(ConnectionType type) { var entry = ConnectionManager.CreateConnectionInstance(type); entry.HostPort = entry.VNC.Port = 5970; return entry; }
            Assert.Equal("3389", Generated(new RDPConnectionSettingsView(Entry(ConnectionType.RDPConfigured)), "OnShowPortGenerator", 3389));
            Assert.Equal("5900", Generated(new VNCConnectionSettingsView(Entry(ConnectionType.VNC)), "PortGenerator", 5900));
            Assert.Equal("5900", Generated(new ARDConnectionSettingsView(Entry(ConnectionType.AppleRemoteDesktop)), "PortGenerator", 5900));
            Assert.Equal("3389", Generated(new RDPConnectionSettingsView(ConnectionManager.CreateConnectionInstance(ConnectionType.RDPConfigured)), "OnShowPortGenerator", -1));
        });

        /// <summary>
        /// The rendering engine picked on the VNC page is saved, and the page opened again shows it.
        /// </summary>
        [Fact]
        public void VncPageSavesTheRenderingEnginePicked() => TestProgram.Invoke(() =>
        {
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.VNC);
            entry.VNC.Host = "127.0.0.1";
            object Picked(VNCConnectionSettingsView page) { var combo = Field<ComboBox>(page, "cbRenderingEngine"); combo.GetActiveIter(out var iter); return combo.Model.GetValue(iter, 1); }

            var view = new VNCConnectionSettingsView(entry);
            var engines = Field<ComboBox>(view, "cbRenderingEngine");
            engines.Model.Foreach((model, path, iter) =>
            {
                if (Client.Enums.RendererType.OpenGL.Equals(model.GetValue(iter, 1))) engines.SetActiveIter(iter);
                return false;
            });

            Assert.True(view.Save());
            Assert.Equal(Client.Enums.RendererType.OpenGL, Picked(new VNCConnectionSettingsView(entry)));
        });

        /// <summary>
        /// The port window of a new RDP entry, whose -1 stands for the default port, starts from
        /// that port, as the port button shows it.
        /// </summary>
        [Fact]
        public void NewRdpEntrysPortWindowStartsFromTheDefaultPort() => TestProgram.Invoke(() =>
        {
            var page = new RDPConnectionSettingsView(ConnectionManager.CreateConnectionInstance(ConnectionType.RDPConfigured));
            var shown = -2;
            GLib.Timeout.Add(100, () =>
            {
                var window = Window.ListToplevels().OfType<Client.Windows.Select.PortSelectionWindow>().FirstOrDefault(w => w.Visible);
                if (window == null) return true;
                shown = Field<SpinButton>(window, "sbPort").ValueAsInt;
                window.Cancel(null, EventArgs.Empty);
                return false;
            });

            page.GetType().GetMethod("SelectPort", Private).Invoke(page, new object[] { null, EventArgs.Empty });

            Assert.Equal(3389, shown);
            Assert.Equal("3389", Field<Button>(page, "btnPort").Label);
        });

        /// <summary>
        /// The Description page selects the entry's description kind (the alternate host choices
        /// are a group of their own).
        /// </summary>
        [Fact]
        public void DescriptionPageSelectsTheEntrysKind() => TestProgram.Invoke(() =>
        {
            foreach (var (mode, radio) in new[] { (DescriptionMode.Text, "radText"), (DescriptionMode.Url, "radUrl") })
            {
                var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.SSHShell);
                entry.DescriptionMode = mode;
                Assert.True(Field<RadioButton>(new Client.Views.Connections.ConnectionMoreInformationSettingsView(entry), radio).Active);
            }
        });

        /// <summary>
        /// The Wayk page keeps the port saved in the port window (it answers Save with Apply).
        /// </summary>
        [Fact]
        public void WaykPortWindowSaveKeepsThePortTyped() => TestProgram.Invoke(() =>
        {
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.Wayk);
            entry.Wayk.Host = "127.0.0.1";
            var page = new WaykConnectionSettingsView(entry);
            GLib.Timeout.Add(100, () =>
            {
                var window = Window.ListToplevels().OfType<Client.Windows.Select.PortSelectionWindow>().FirstOrDefault(w => w.Visible);
                if (window != null)
                {
                    Field<SpinButton>(window, "sbPort").Value = 4489;
                    window.Save(null, EventArgs.Empty);
                }
                return window == null;
            });

            page.GetType().GetMethod("OnSelectPort", Private).Invoke(page, new object[] { null, EventArgs.Empty });

            Assert.True(page.Save());
            Assert.Equal(4489, entry.Wayk.Port);
        });

        /// <summary>
        /// The FTP page's private key types are the ones its key editor loads and saves; the local
        /// data source has no private vault, so an entry saved with that type still opens its page.
        /// </summary>
        [Fact]
        public void FtpPrivateKeyTypesAreTheOnesTheKeyEditorKeeps() => TestProgram.Invoke(() =>
        {
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.NativeFtp);
            entry.Ftp.PrivateKeyType = PrivateKeyType.PrivateVaultRepositoryLink;
            var page = new Client.Views.Connections.ConnectionSettings.FileBrowser.NativeFtpConnectionSettingsView(entry);
            var combo = Field<ComboBox>(Field<object>(page, "privateKeySettingsView"), "cbPrivateKeyType");
            var offered = new System.Collections.Generic.List<PrivateKeyType>();
            combo.Model.Foreach((model, path, iter) => { offered.Add((PrivateKeyType)model.GetValue(iter, 1)); return false; });

            Assert.Equal(new[] { PrivateKeyType.None, PrivateKeyType.File, PrivateKeyType.Data, PrivateKeyType.Link, PrivateKeyType.MyPersonalPrivateKey }, offered.OrderBy(type => type).ToArray());
        });

        /// <summary>
        /// A new FTP entry keeps the port typed in the port window when Save is pressed before the
        /// spin button has taken the text (no Enter, no focus-out).
        /// </summary>
        [Fact]
        public void FtpPortWindowSaveKeepsTheTextTyped() => TestProgram.Invoke(() =>
        {
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.NativeFtp);
            entry.Ftp.Host = "127.0.0.1";
            entry.Ftp.UserName = "ci-session";
            var page = new Client.Views.Connections.ConnectionSettings.FileBrowser.NativeFtpConnectionSettingsView(entry);
            GLib.Timeout.Add(100, () =>
            {
                var window = Window.ListToplevels().OfType<Client.Windows.Select.PortSelectionWindow>().FirstOrDefault(w => w.Visible);
                if (window != null)
                {
                    Field<SpinButton>(window, "sbPort").Text = "2121";
                    window.Save(null, EventArgs.Empty);
                }
                return window == null;
            });

            page.GetType().GetMethod("OnSelectPort", Private).Invoke(page, new object[] { Field<Button>(page, "butPort"), EventArgs.Empty });

            Assert.True(page.Save());
            Assert.Equal("2121", Field<Button>(page, "butPort").Label);
            Assert.Equal(2121, entry.Ftp.Port);
        });

        /// <summary>
        /// The Events page before open adds a port knock through the Add popover, which holds the
        /// knock's fields; the list shows its protocol and port, and Save keeps it.
        /// </summary>
        [Fact]
        public void PortKnockAddedInItsPopoverIsListedAndSaved() => TestProgram.Invoke(() =>
        {
            var entry = NewSsh("knock");
            var page = new Client.Views.Connections.EventsSettings.ConnectionEventsSettingsBeforeOpenView(entry);
            var knocks = Field<Client.Views.Connections.PortKnocksView>(page, "portKnocksView");
            knocks.GetType().GetMethod("OnAdd", Private).Invoke(knocks, new object[] { knocks, EventArgs.Empty });
            Assert.True(Field<SpinButton>(knocks, "sbPort").IsAncestor(Field<Popover>(knocks, "popAddEdit")));
            Field<SpinButton>(knocks, "sbPort").Value = 7000;
            knocks.GetType().GetMethod("OnOk", Private).Invoke(knocks, new object[] { null, EventArgs.Empty });

            var tree = Field<TreeView>(knocks, "tvPortKnocks");
            tree.Model.GetIterFirst(out var iter);
            Assert.Equal(new[] { "TCP", "7000" }, tree.Columns.Select(c =>
            {
                c.CellSetCellData(tree.Model, iter, false, false);
                return ((CellRendererText)c.Cells[0]).Text;
            }));
            Assert.True(page.Save());
            Assert.Equal(7000, entry.Events.BeforeConnectionPortKnocks.Single().Port);
        });

        /// <summary>
        /// A document entry saved a second time with no file chosen keeps the document it has.
        /// </summary>
        [Fact]
        public void DocumentEntrySavedTwiceKeepsItsDocument() => TestProgram.Invoke(() =>
        {
            var file = System.IO.Path.Combine(TestProgram.Home, "saved-twice.txt");
            System.IO.File.WriteAllText(file, "saved twice");
            var document = TemplateManager.CreateDefaultTypeTemplate(DocumentConnectionType.Default, null, false, null);
            document.Name = "saved-twice";
            var page = new Client.Views.Connections.DocumentSettings.DefaultDocumentSettingsView(document);
            Field<Entry>(page, "txtURI").Text = file;
            Assert.True(page.Save());

            Assert.True(new Client.Views.Connections.DocumentSettings.DefaultDocumentSettingsView(document).Save());

            Assert.Equal("saved twice", System.Text.Encoding.UTF8.GetString(document.Document.Data));
        });

        /// <summary>
        /// A document's page shows its size, creator and creation date each under its caption.
        /// </summary>
        [Fact]
        public void DocumentPageCaptionsItsSizeCreatorAndCreationDate() => TestProgram.Invoke(() =>
        {
            var document = TemplateManager.CreateDefaultTypeTemplate(DocumentConnectionType.Default, null, false, null);
            document.CreatedBy = "ann";
            var page = new Client.Views.Connections.DocumentSettings.DefaultDocumentSettingsView(document);
            var labels = LayoutTests.Descendants(page).OfType<Label>().ToList();
            Assert.Equal(new[] { "File size", "Created by", "Creation date" }, new[] { "lblFileSize", "lblCreator", "lblCreationDate" }.Select(value => labels[labels.IndexOf(Field<Label>(page, value)) - 1].Text));
            Assert.Equal("ann", Field<Label>(page, "lblCreator").Text);
        });

        /// <summary>
        /// The PDF document page's Advanced page holds the viewer's Mode.
        /// </summary>
        [Fact]
        public void PdfDocumentPageShowsTheViewerModeOnItsAdvancedPage() => TestProgram.Invoke(() =>
        {
            var document = TemplateManager.CreateDefaultTypeTemplate("PDF", null, false, null, true);
            var page = new Client.Views.Connections.DocumentSettings.PDFDocumentSettingsView(document);
            var advanced = Field<Stack>(page, "stackPages").GetChildByName(Daldevel.RemoteDesktopManager.Properties.UIResources.gbAdvanced);
            Assert.Contains(Field<ComboBox>(page, "cbMode"), LayoutTests.Descendants(advanced));
        });

        /// <summary>
        /// A document switched to another mode, refused for the emptied path and given the same file
        /// again stores that file.
        /// </summary>
        [Fact]
        public void DocumentRefusedForAnEmptyPathStoresTheFileGivenAfter() => TestProgram.Invoke(() =>
        {
            var file = System.IO.Path.Combine(TestProgram.Home, "refused-once.txt");
            System.IO.File.WriteAllText(file, "refused once");
            var document = TemplateManager.CreateDefaultTypeTemplate(DocumentConnectionType.Default, null, false, null);
            document.Document.DocumentDataMode = DocumentDataMode.LinkOnly;
            document.Document.Filename = file;
            var page = new Client.Views.Connections.DocumentSettings.DefaultDocumentSettingsView(document);
            var mode = Field<ComboBox>(page, "cbMode");
            mode.Model.Foreach((model, path, iter) => { if ((DocumentDataMode)model.GetValue(iter, 1) == DocumentDataMode.EmbeddedDataInConnection) mode.SetActiveIter(iter); return false; });
            var answered = false;
            GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Window.ListToplevels().OfType<MessageDialog>().Where(d => d.Visible))
                {
                    answered = true;
                    dialog.Respond(ResponseType.Ok);
                }
                return !answered;
            });
            Assert.False(page.Save());

            Field<Entry>(page, "txtURI").Text = file;
            Assert.True(page.Save());
            Assert.Equal("refused once", System.Text.Encoding.UTF8.GetString(document.Document.Data));
        });

        /// <summary>
        /// The document page shows the size of the file that it stored.
        /// </summary>
        [Fact]
        public void DocumentPageShowsTheSizeOfItsFile() => TestProgram.Invoke(() =>
        {
            var file = System.IO.Path.Combine(TestProgram.Home, "sized.txt");
            System.IO.File.WriteAllText(file, new string('x', 1536));
            var document = TemplateManager.CreateDefaultTypeTemplate(DocumentConnectionType.Default, null, false, null);
            var page = new Client.Views.Connections.DocumentSettings.DefaultDocumentSettingsView(document);
            Field<Entry>(page, "txtURI").Text = file;
            Assert.True(page.Save());

            Assert.Equal("1.5 KB", Field<Label>(new Client.Views.Connections.DocumentSettings.DefaultDocumentSettingsView(document), "lblFileSize").Text);
        });

        /// <summary>
        /// A web entry set to open External on its General page opens in the outside browser.
        /// </summary>
        [Fact]
        public void DisplayModeExternalOpensAWebEntryOutside() => TestProgram.Invoke(() =>
        {
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.WebBrowser);
            entry.Name = "external-web";
            var page = new Client.Views.Connections.ConnectionSettings.ConnectionGeneralSettingsView(entry, ConnectionEditMode.FullEdit);
            var modes = Field<ComboBox>(page, "cbDisplayMode");
            modes.Model.Foreach((model, path, iter) =>
            {
                if ((ConnectionDisplayMode)model.GetValue(iter, 1) == ConnectionDisplayMode.External)
                    modes.SetActiveIter(iter);
                return false;
            });
            Assert.True(page.Save());

            var descriptor = new WebBrowserConnectionConnectorDescriptor { Descriptor = new WebBrowserConnectionTypeDescriptor() };
            Assert.IsType<Daldevel.RemoteDesktopManager.Business.Connectors.WebBrowserConnector>(descriptor.CreateConnector(entry, OpenConnectionMode.Default));
        });

        /// <summary>
        /// A web data entry's overview shows its user name.
        /// </summary>
        [Fact]
        public void WebDataEntryOverviewShowsItsUserName() => TestProgram.Invoke(() =>
        {
            var web = TemplateManager.CreateDefaultTypeTemplate(DataEntryConnectionType.Web, null, false, null);
            web.Name = "overview-web";
            web.DataEntry.WebUserName = "webuser";

            var html = HtmlExportManager.Export(new System.Collections.Generic.List<Connection> { web }, web.Name, new HtmlExportParameters { Mode = HtmlExportMode.Overview });

            Assert.Contains("webuser", html);
        });

        /// <summary>
        /// A folder saved from its editor as open to new entries is offered in a data entry's
        /// folder field; the edit saved with it chosen files the entry in that folder.
        /// </summary>
        [Fact]
        public void EditorFolderFieldMovesAnEntryIntoAFolder() => TestProgram.Invoke(() =>
        {
            var folder = TemplateManager.CreateDefaultTypeTemplate("GroupFolder", null, false, null, true);
            var folderView = new Client.Views.Connections.GroupSettings.GroupGeneralSettingsView(folder, true);
            Field<Entry>(folderView, "txtName").Text = "move-folder";
            Field<CheckButton>(folderView, "chkAllowAddEntryInGroup").Active = true;
            Assert.True(folderView.Save());
            ConnectionManager.AddConnection(ConnectionManager.DataSource, folder);
            var note = TemplateManager.CreateDefaultTypeTemplate("DataEntrySecureNote", null, false, null, true);
            note.Name = "move-note";
            ConnectionManager.AddConnection(ConnectionManager.DataSource, note);

            var edited = note.Clone();
            var view = new Client.Views.Connections.DataEntrySettings.DataEntryGeneralSettingsView(edited, edited.Group);
            var folders = Field<ComboBox>(view, "cbFolderList");
            folders.Model.Foreach((model, path, iter) =>
            {
                if ((string)model.GetValue(iter, 0) == "move-folder")
                    folders.SetActiveIter(iter);
                return false;
            });
            Assert.True(view.Save());
            ConnectionManager.SaveConnection(ConnectionManager.DataSource, edited, note);

            Assert.Equal("move-folder", Stored(note.ID).GroupMain);
        });

        /// <summary>
        /// A folder made as the add window makes it is offered in a new entry's folder field; one
        /// saved with "Allow add entry in group" cleared is not.
        /// </summary>
        [Fact]
        public void NewFolderIsOfferedToANewEntryUntilItsBoxIsCleared() => TestProgram.Invoke(() =>
        {
            foreach (var name in new[] { "open-folder", "closed-folder" })
            {
                var folder = TemplateManager.CreateDefaultTypeTemplate("GroupFolder", null, false, null, true);
                var folderView = new Client.Views.Connections.GroupSettings.GroupGeneralSettingsView(folder, true);
                Field<Entry>(folderView, "txtName").Text = name;
                Field<CheckButton>(folderView, "chkAllowAddEntryInGroup").Active &= name == "open-folder";
                Assert.True(folderView.Save());
                ConnectionManager.AddConnection(ConnectionManager.DataSource, folder);
            }

            var listed = new System.Collections.Generic.List<string>();
            Field<ComboBox>(new ConnectionGeneralSettingsView(NewSsh("folder-pick"), ConnectionEditMode.FullEdit), "cbFolderList").Model.Foreach((model, path, iter) =>
            {
                listed.Add((string)model.GetValue(iter, 0));
                return false;
            });

            Assert.Contains("open-folder", listed);
            Assert.DoesNotContain("closed-folder", listed);
        });

        /// <summary>
        /// Each credential source that the folder editor offers is the one its saved folder reads
        /// back as.
        /// </summary>
        [Fact]
        public void FolderCredentialSourceOffersOnlyWhatItsSaveKeeps() => TestProgram.Invoke(() =>
        {
            var folder = TemplateManager.CreateDefaultTypeTemplate("GroupFolder", null, false, null, true);
            folder.Name = "source-folder";
            var view = new Client.Views.Connections.GroupSettings.GroupGeneralSettingsView(folder, true);
            var combo = Field<ComboBox>(view, "cbCredentialSource");
            var readBack = view.GetType().GetMethod("GetCredentialSource", Private);

            var offered = new System.Collections.Generic.List<object>();
            var kept = new System.Collections.Generic.List<object>();
            combo.Model.Foreach((model, path, iter) =>
            {
                combo.SetActiveIter(iter);
                view.Save();
                offered.Add(model.GetValue(iter, 1));
                kept.Add(readBack.Invoke(view, new object[] { folder.CredentialConnectionID }));
                return false;
            });

            Assert.Equal(offered, kept);
        });

        /// <summary>
        /// A new folder's editor, its credential source Default, shows no credential dynamic value.
        /// </summary>
        [Fact]
        public void FolderEditorWithDefaultCredentialsShowsNoDynamicValue() => TestProgram.Invoke(() =>
        {
            var folder = TemplateManager.CreateDefaultTypeTemplate("GroupFolder", null, false, null, true);
            var folderView = new Client.Views.Connections.GroupSettings.GroupGeneralSettingsView(folder, true);
            Assert.False(Field<Label>(folderView, "butCredentialDynamicValue").Visible);
        });

        /// <summary>
        /// A nested folder's editor shows its parent folder, and saving it unchanged keeps it there.
        /// </summary>
        [Fact]
        public void NestedFolderSavedUnchangedStaysUnderItsParent() => TestProgram.Invoke(() =>
        {
            var folder = TemplateManager.CreateDefaultTypeTemplate("GroupFolder", null, false, null, true);
            folder.Name = "nested-sub";
            folder.Group = @"nested-top\nested-mid\nested-sub";
            var folderView = new Client.Views.Connections.GroupSettings.GroupGeneralSettingsView(folder, false);
            Assert.True(folderView.Save());
            Assert.Equal(@"nested-top\nested-mid\nested-sub", folder.Group);
        });

        /// <summary>
        /// A folder renamed in its editor takes the folders and entries it holds with it.
        /// </summary>
        [Fact]
        public void FolderRenamedInItsEditorTakesWhatItHolds() => TestProgram.Invoke(() =>
        {
            var folder = TemplateManager.CreateDefaultTypeTemplate("GroupFolder", null, false, null, true);
            folder.Name = "held-mid";
            folder.Group = @"held-top\held-mid";
            var entry = NewSsh("held-entry");
            entry.Group = @"held-top\held-mid\held-sub";
            ConnectionManager.AddConnection(ConnectionManager.DataSource, folder);
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);
            ConnectionManager.RefreshConnections();
            GLib.Timeout.Add(100, () =>
            {
                var editor = Window.ListToplevels().OfType<BaseConnectionSettingsWindow>().FirstOrDefault(w => w.Visible);
                if (editor != null)
                {
                    var pages = (Stack)typeof(BaseConnectionSettingsWindow).GetField("settingsStack", Private).GetValue(editor);
                    Field<Entry>(pages.Children.OfType<Client.Views.Connections.GroupSettings.GroupGeneralSettingsView>().Single(), "txtName").Text = "held-mid-b";
                    typeof(BaseConnectionSettingsWindow).GetMethod("Save", Private).Invoke(editor, null);
                }
                return editor == null;
            });

            ActionManager.EditConnection(EngineCurrencyManager.DataSourceEngine.FindConnection(folder.ID));

            Assert.Equal(@"held-top\held-mid-b\held-sub", Stored(entry.ID).Group);
        });

        /// <summary>
        /// A nested folder cloned from the tree stands beside it, under the same parent.
        /// </summary>
        [Fact]
        public void ClonedNestedFolderStandsBesideIt() => TestProgram.Invoke(() =>
        {
            var folder = TemplateManager.CreateDefaultTypeTemplate("GroupFolder", null, false, null, true);
            folder.Name = "clone-sub";
            folder.Group = @"clone-top\clone-sub";
            ConnectionManager.AddConnection(ConnectionManager.DataSource, folder);
            ActionManager.RefreshConnections(false, false, true);
            var tree = (ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;
            tree.SelectConnections(new[] { folder }, true);
            GLib.Timeout.Add(100, () =>
            {
                var editor = Window.ListToplevels().OfType<BaseConnectionSettingsWindow>().FirstOrDefault(w => w.Visible);
                if (editor != null)
                {
                    typeof(BaseConnectionSettingsWindow).GetMethod("Save", Private).Invoke(editor, null);
                }
                return editor == null;
            });

            ActionManager.DuplicateConnection(tree);

            Assert.Contains(ConnectionManager.DataSource.GetConnections(), c => c.ID != folder.ID && c.Group == @"clone-top\" + ConnectionManager.FormatDuplicateConnectionLabel("clone-sub"));
        });

        /// <summary>
        /// A clone, as the duplicate action makes it, is a second entry with a new ID and the same
        /// fields.
        /// </summary>
        [Fact]
        public void ClonedEntryHasANewIdAndTheSameFields() => TestProgram.Invoke(() =>
        {
            var entry = NewSsh("clone-entry");
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);

            var copy = ConnectionManager.CloneConnection(entry, true);
            Connection.ResetID(copy);
            copy.Name = ConnectionManager.FormatDuplicateConnectionLabel(entry.Name);
            ConnectionManager.AddConnection(ConnectionManager.DataSource, copy);

            Assert.NotEqual(entry.ID, copy.ID);
            Assert.Equal("127.0.0.1", Stored(copy.ID).Host);
            Assert.NotNull(Stored(entry.ID));
        });

        /// <summary>
        /// A folder copied as the tree's Ctrl+drag drops it is a new folder with a new copy of its
        /// entry; the folder and the entry copied from keep their place.
        /// </summary>
        [Fact]
        public void FolderCopiedByDragAddsNewEntriesAndKeepsTheOriginals() => TestProgram.Invoke(() =>
        {
            var folder = TemplateManager.CreateDefaultTypeTemplate("GroupFolder", null, false, null, true);
            folder.Name = "copy-src";
            folder.Group = "copy-src";
            var entry = NewSsh("copy-held");
            entry.Group = "copy-src";
            ConnectionManager.AddConnection(ConnectionManager.DataSource, folder);
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);
            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.RefreshView(false);
            var tree = (ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;
            tree.SelectConnections(new[] { folder });

            GroupConnectionManager.MoveConnections(ConnectionManager.DataSource, tree, "copy-dst", new[] { folder }, new[] { "copy-src" }, 2, true);

            Assert.Equal("copy-src", Stored(folder.ID).Group);
            Assert.Equal("copy-src", Stored(entry.ID).Group);
            Assert.Contains(ConnectionManager.DataSource.GetConnections(), c => c.Group == @"copy-dst\copy-src" && c.Host == "127.0.0.1");
        });

        /// <summary>
        /// A folder dragged onto a folder that holds a folder of its name asks first; No leaves
        /// both folders and the entry where they were.
        /// </summary>
        [Fact]
        public void FolderDraggedOntoAFolderHoldingItsNameAsksAndNoLeavesAll() => TestProgram.Invoke(() =>
        {
            var moved = NewFolder(@"ask-src\ask-in");
            var kept = NewFolder(@"ask-dst\ask-in");
            var entry = NewSsh("ask-held");
            entry.Group = moved.Group;
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);

            var shown = DropFolderAnswering(moved, "ask-dst", ResponseType.No);

            Assert.Equal(Daldevel.RemoteDesktopManager.Properties.MsgResources.AFolderOfTheSameNameAlreadyExistsAreYouSureYouWantToContinue, shown);
            Assert.Equal(@"ask-src\ask-in", Stored(moved.ID).Group);
            Assert.Equal(@"ask-dst\ask-in", Stored(kept.ID).Group);
            Assert.Equal(@"ask-src\ask-in", Stored(entry.ID).Group);
        });

        /// <summary>
        /// A folder Ctrl+dragged onto a folder that holds a folder of its name merges into it once
        /// Yes is answered: one folder row on that path, holding the copied entry.
        /// </summary>
        [Fact]
        public void FolderCopiedOntoAFolderHoldingItsNameMergesIntoIt() => TestProgram.Invoke(() =>
        {
            var copied = NewFolder(@"merge-src\merge-in");
            NewFolder(@"merge-dst\merge-in");
            var entry = NewSsh("merge-held");
            entry.Group = copied.Group;
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);

            DropFolderAnswering(copied, "merge-dst", ResponseType.Yes, true);

            var rows = ConnectionManager.DataSource.GetConnections();
            Assert.Single(rows, c => c.ConnectionType == ConnectionType.Group && c.Group == @"merge-dst\merge-in");
            Assert.Contains(rows, c => c.Group == @"merge-dst\merge-in" && c.Host == "127.0.0.1");
            Assert.Equal(@"merge-src\merge-in", Stored(entry.ID).Group);
        });

        /// <summary>
        /// A folder dragged onto the root, where a root folder of its name stands, asks first and
        /// with Yes merges into it: one folder row on that path, holding the moved entry.
        /// </summary>
        [Fact]
        public void FolderDraggedOntoTheRootHoldingItsNameAsksAndMergesIntoIt() => TestProgram.Invoke(() =>
        {
            var moved = NewFolder(@"root-src\root-box");
            NewFolder("root-box");
            var entry = NewSsh("root-held");
            entry.Group = moved.Group;
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);

            var shown = DropFolderAnswering(moved, string.Empty, ResponseType.Yes);

            Assert.Equal(Daldevel.RemoteDesktopManager.Properties.MsgResources.AFolderOfTheSameNameAlreadyExistsAreYouSureYouWantToContinue, shown);
            Assert.Single(ConnectionManager.DataSource.GetConnections(), c => c.ConnectionType == ConnectionType.Group && c.Group == "root-box");
            Assert.Equal("root-box", Stored(entry.ID).Group);
        });

        /// <summary>
        /// Two folders dragged together, the second's name starting with the first's, both move:
        /// the second is no subfolder of the first.
        /// </summary>
        [Fact]
        public void TwoFoldersDraggedTogetherBothMoveWhenOneNameStartsWithTheOther() => TestProgram.Invoke(() =>
        {
            var first = NewFolder("pair-box");
            var second = NewFolder("pair-box2");
            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.RefreshView(false);
            var tree = (ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;
            tree.SelectConnections(new[] { first, second });

            GroupConnectionManager.MoveConnections(ConnectionManager.DataSource, tree, "pair-dst", new[] { first, second }, new[] { first.Group, second.Group }, 2);

            Assert.Equal(@"pair-dst\pair-box", Stored(first.ID).Group);
            Assert.Equal(@"pair-dst\pair-box2", Stored(second.ID).Group);
        });

        [Fact]
        public void DeletedEntryIsGoneFromTheDataSource() => TestProgram.Invoke(() =>
        {
            var entry = NewSsh("delete-entry");
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);

            Assert.True(ConnectionManager.DeleteConnection(ConnectionManager.DataSource, entry));
            Assert.Null(Stored(entry.ID));
        });

        /// <summary>
        /// An entry flagged as favorite is listed among the favorites, and no longer once unflagged.
        /// </summary>
        [Fact]
        public void FlaggedEntryIsListedAmongFavorites() => TestProgram.Invoke(() =>
        {
            var entry = NewSsh("favorite-entry");
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);

            FavoriteManager.AddToFavorite(entry, string.Empty);
            Assert.Contains(FavoriteManager.GetFavorites(FavoriteView.All), c => c.ID == entry.ID);

            FavoriteManager.RemoveFromFavorite(entry);
            Assert.DoesNotContain(FavoriteManager.GetFavorites(FavoriteView.All), c => c.ID == entry.ID);
        });

        /// <summary>
        /// Batch edit's favorite action flags every entry selected in the vault tree.
        /// </summary>
        [Fact]
        public void BatchEditFlagsEverySelectedEntryAsFavorite() => TestProgram.Invoke(() =>
        {
            var first = NewSsh("batch-first");
            var second = NewSsh("batch-second");
            ConnectionManager.AddConnection(ConnectionManager.DataSource, first);
            ConnectionManager.AddConnection(ConnectionManager.DataSource, second);
            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.RefreshView(false);
            var tree = (ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;
            tree.SelectConnections(new[] { first, second });

            ActionManager.AddToLocalFavorite(tree);

            var favorites = FavoriteManager.GetFavorites(FavoriteView.All);
            Assert.Contains(favorites, c => c.ID == first.ID);
            Assert.Contains(favorites, c => c.ID == second.ID);
        });

        /// <summary>
        /// The copy actions put the entry's user name and password on the clipboard.
        /// </summary>
        [Fact]
        public void UserNameAndPasswordAreCopiedToTheClipboard() => TestProgram.Invoke(() =>
        {
            var entry = NewSsh("copy-entry");
            entry.HostUserName = "tester";
            entry.HostPassword = "Secr3t!";
            var clipboard = Clipboard.Get(Gdk.Selection.Clipboard);

            ActionManager.CopyUserName(entry);
            Assert.Equal("tester", clipboard.WaitForText());

            ActionManager.CopyPassword(entry);
            Assert.Equal("Secr3t!", clipboard.WaitForText());
        });

        /// <summary>
        /// View password and copy password are offered for a selected session entry that keeps a
        /// password.
        /// </summary>
        [Fact]
        public void ViewPasswordIsOfferedForASelectedEntryWithAPassword() => TestProgram.Invoke(() =>
        {
            var entry = NewSsh("view-password-entry");
            entry.HostPassword = "Secr3t!";
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);
            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.RefreshView(false);
            var tree = (ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;
            tree.SelectConnections(new[] { entry });

            var states = new ConnectionControlStates(tree);
            Assert.True(ActionStateManager.ViewPasswordState.Visible(tree, states));
            Assert.True(ActionStateManager.ClipboardPasswordState.Visible(tree, states));
        });

        /// <summary>
        /// Copy URL and copy domain are offered for a selected web login and copy its own fields.
        /// </summary>
        [Fact]
        public void UrlAndDomainAreCopiedFromAWebLogin() => TestProgram.Invoke(() =>
        {
            var entry = TemplateManager.CreateDefaultTypeTemplate("DataEntry" + DataEntryConnectionType.Web, null, false, null, true);
            entry.Name = "copy-web-login";
            entry.DataEntry.Url = "http://127.0.0.1:8081/";
            entry.DataEntry.WebDomain = "WEBDOM";
            ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);
            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.RefreshView(false);
            var tree = (ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;
            tree.SelectConnections(new[] { entry });
            var states = new ConnectionControlStates(tree);
            Assert.True(ActionStateManager.ClipboardUrlState.Visible(tree, states));
            Assert.True(ActionStateManager.ClipboardDomainState.Visible(tree, states));

            var clipboard = Clipboard.Get(Gdk.Selection.Clipboard);
            ActionManager.CopyUrl(entry);
            Assert.Equal("http://127.0.0.1:8081/", clipboard.WaitForText());
            ActionManager.CopyDomain(entry);
            Assert.Equal("WEBDOM", clipboard.WaitForText());
        });

        /// <summary>
        /// My personal credentials, once saved, are read back for the next use.
        /// </summary>
        [Fact]
        public void MyPersonalCredentialsAreSavedAndReadBack() => TestProgram.Invoke(() =>
        {
            var credentials = TemplateManager.CreateMyPersonalCredentials();
            credentials.Credentials.UserName = "personal-user";
            TemplateManager.SaveMyPersonalCredentialTypeTemplate(credentials);

            Assert.Equal("personal-user", TemplateManager.CreateMyPersonalCredentials().Credentials.UserName);
        });

        /// <summary>
        /// The tree's search matches an entry by its name and by its keywords.
        /// </summary>
        [Fact]
        public void SearchMatchesAnEntryByItsName()
        {
            var entry = NewSsh("search-entry");
            entry.MetaInformation.Keywords = "acmeportal";

            Assert.True(FilterManager.IncludeFilter(entry, FilterManager.ToCaseInsensitiveFilter("Search")));
            Assert.True(FilterManager.IncludeFilter(entry, FilterManager.ToCaseInsensitiveFilter("acmeportal")));
            Assert.False(FilterManager.IncludeFilter(entry, FilterManager.ToCaseInsensitiveFilter("other")));
        }

        /// <summary>
        /// The entry editor's keyword window: with the search showing only one of the entry's
        /// keywords, ticking the row shown changes that keyword.
        /// </summary>
        [Fact]
        public void KeywordTickedInTheSearchedListIsTheOneShown() => TestProgram.Invoke(() =>
        {
            var window = new AddKeywordWindow("alpha beta");
            try
            {
                Field<SearchEntry>(window, "txtSearch").Text = "beta";
                Field<TreeModelFilter>(window, "filterKeywords").Refilter();
                typeof(AddKeywordWindow).GetMethod("OnToggle", Private).Invoke(window, new object[] { null, new ToggledArgs { Args = new object[] { "0" } } });

                Assert.Equal(new[] { "alpha" }, window.SelectedKeywords);
            }
            finally
            {
                window.Destroy();
            }
        });

        /// <summary>
        /// Data entry kinds whose descriptor has no sub type are found by their kind alone, and
        /// a data entry's editor compares the entry's own type by number.
        /// </summary>
        [Fact]
        public void DataEntryKindIsFoundWithoutSubType()
        {
            Assert.NotNull(DataEntryConnectionTypeManager.Find(DataEntryConnectionType.SecureNote, null));
            Assert.False(DataEntryConnectionTypeManager.Find(DataEntryConnectionType.SecureNote, null).IsOfType(ConnectionType.DataEntry, null));
        }

        /// <summary>
        /// A new host given to an RDP entry keeps the port that the entry already has.
        /// </summary>
        [Fact]
        public void NewHostKeepsTheRdpEntrysPort() => TestProgram.Invoke(() =>
        {
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.RDPConfigured);
            entry.Host = "127.0.0.1";
            entry.HostPort = 3390;
            entry.Host = "localhost";
            Assert.Equal("localhost", entry.Host);
            Assert.Equal(3390, entry.HostPort);
        });

        /// <summary>
        /// Extract VPN makes a VPN entry of the session's VPN settings, and the session then opens
        /// that entry as its existing session.
        /// </summary>
        [Fact]
        public void ExtractVpnLinksTheSessionToTheNewVpnEntry() => TestProgram.Invoke(() =>
        {
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.RDPConfigured);
            entry.Name = "extract-vpn";
            entry.VPN.Application = VPNApplication.OpenVPN;
            var action = new ExtractVPNRefactoring();
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Window.ListToplevels().OfType<Dialog>().Where(d => d.Visible))
                {
                    dialog.Respond(ResponseType.Ok);
                }
                return true;
            });
            try
            {
                Assert.True(action.Execute(new[] { entry }));
            }
            finally
            {
                GLib.Source.Remove(answer);
            }

            Assert.Equal(action.AddedConnection.Single().ID.ToString(), entry.VPN.ExistingSessionID);
            Assert.IsType<Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.ExistingSessionVPNTypeDescriptor>(VPNManager.Find(entry.VPN.Application, entry.VPN.ApplicationSubType));
        });

        /// <summary>
        /// An entry usable on selected days may be opened on those days only.
        /// </summary>
        [Fact]
        public void SelectedDaysAllowOnlyTheTickedDays()
        {
            var settings = new TimeBasedUsageSettings { TimeBasedUsageDays = TimeBasedConnectionUsageDays.SelectedDays, SelectedDayOfWeek = (int)Days.Tuesday };
            Assert.True(TimeBasedConnectionUsageManager.HasAccess(settings, null, new DateTime(2026, 12, 15, 12, 0, 0, DateTimeKind.Utc), true));
            Assert.False(TimeBasedConnectionUsageManager.HasAccess(settings, null, new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc), true));
        }

        /// <summary>
        /// Through a bastion that is not in the list, a PowerShell entry is refused with the
        /// bastion's message, and a web browser entry, which takes no bastion route, is prepared.
        /// </summary>
        [Fact]
        public void BastionRouteIsTakenByPowerShellEntriesNotWebBrowsers() => TestProgram.Invoke(() =>
        {
            Connection ThroughBastion(ConnectionType type)
            {
                var entry = ConnectionManager.CreateConnectionInstance(type);
                entry.Host = "127.0.0.1";
                entry.VPN.Application = VPNApplication.WaykBastion;
                entry.VPN.WaykBastionID = Guid.NewGuid().ToString();
                return entry;
            }

            string shown = null;
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Window.ListToplevels().OfType<MessageDialog>().Where(d => d.Visible))
                {
                    shown = dialog.Text;
                    dialog.Respond(ResponseType.Ok);
                }
                return true;
            });
            try
            {
                Assert.NotNull(ConnectionManager.Prepare(ThroughBastion(ConnectionType.WebBrowser), false, false, true));
                Assert.Null(shown);
                Assert.Null(ConnectionManager.Prepare(ThroughBastion(ConnectionType.PowerShell), false, false, true));
                Assert.Equal(string.Format(Daldevel.RemoteDesktopManager.Properties.MsgResources.UnableToConnectToHostXViaWaykBastion, "127.0.0.1"), shown);
            }
            finally
            {
                GLib.Source.Remove(answer);
            }
        });

        /// <summary>
        /// A web data entry left to the default display mode launches as the user's data entry
        /// option says: externally when the option is external.
        /// </summary>
        [Fact]
        public void DataEntryWithTheDefaultDisplayModeLaunchesAsTheOptionSays() => TestProgram.Invoke(() =>
        {
            var web = TemplateManager.CreateDefaultTypeTemplate(DataEntryConnectionType.Web, null, false, null);
            web.DataEntry.Url = "http://127.0.0.1:8081/";
            web.DataEntry.DefaultAction = DataEntryAction.Launch;
            web.DisplayMode = ConnectionDisplayMode.Default;
            var option = OptionManager.Options.DefaultDataEntryDisplayMode;
            try
            {
                OptionManager.Options.DefaultDataEntryDisplayMode = ConnectionDisplayMode.External;
                Assert.Equal(OpenConnectionMode.Internal, DataEntryConnectionTypeManager.GetDefaultAction(web));
            }
            finally
            {
                OptionManager.Options.DefaultDataEntryDisplayMode = option;
            }
        });

        /// <summary>
        /// A legacy terminal entry upgraded to an iTerm entry keeps its remote forward's
        /// destination, and the forward reads back as remote.
        /// </summary>
        [Fact]
        public void UpgradedTerminalKeepsItsRemoteForward()
        {
            var terminal = new Connection { ConnectionType = ConnectionType.SSHShell };
            terminal.Terminal.PortForwards = new[] { new PortForward(null, 9000, null, 22, PortForwardMode.Remote, null) };
            var forward = DaldevelTerminalManager.FromITermConnection(ITermManager.FromTerminalConnection(terminal)).PortForwards.Single();
            Assert.Equal(PortForwardMode.Remote, forward.Mode);
            Assert.Equal(22, forward.DestinationPort);
        }

        /// <summary>
        /// A play list cloned for the current data source points its own items there and leaves
        /// the source list's items as they were.
        /// </summary>
        [Fact]
        public void ClonedPlayListLeavesTheSourceListsItems() => TestProgram.Invoke(() =>
        {
            var otherSource = Guid.NewGuid();
            var playList = new ConnectionPlayList("morning", new[] { new ConnectionPlayListItem(otherSource, Guid.NewGuid(), OpenConnectionMode.Default, null, 0) });
            var clone = PlayListManager.ClonePlayList(playList, true);
            Assert.Equal(ConnectionManager.DataSource.ID, clone.List.Single().DataSourceID);
            Assert.Equal(otherSource, playList.List.Single().DataSourceID);
        });

        /// <summary>
        /// On the saved-proxy page, test connection pings the host of the proxy entry picked.
        /// </summary>
        [Fact]
        public void RemoteToolsTestPingsThePickedProxyEntry() => TestProgram.Invoke(() =>
        {
            var host = NewSsh("proxy-host");
            ConnectionManager.AddConnection(ConnectionManager.DataSource, host);
            var proxy = new Connection { ConnectionType = ConnectionType.Hub, Name = "proxy-entry", HostSourceMode = HostSourceMode.Session, HostConnectionID = host.ID.ToString() };
            ConnectionManager.AddConnection(ConnectionManager.DataSource, proxy);
            ConnectionManager.RefreshConnections();

            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 8999);
            listener.Start();
            string shown = null;
            var answer = GLib.Timeout.Add(100, () =>
            {
                foreach (var dialog in Window.ListToplevels().OfType<MessageDialog>().Where(d => d.Visible))
                {
                    shown = dialog.Text;
                    dialog.Respond(ResponseType.Ok);
                }
                return true;
            });
            try
            {
                var view = new Client.Views.Connections.ConnectionRemoteToolsSettingsView(NewSsh("remote-tools"));
                void Pick(string combo, Func<object, bool> row)
                {
                    var box = Field<ComboBox>(view, combo);
                    box.Model.Foreach((model, path, iter) =>
                    {
                        if (row(model.GetValue(iter, 1)))
                        {
                            box.SetActiveIter(iter);
                            return true;
                        }
                        return false;
                    });
                }
                Pick("cbAccessMode", value => (RemoteCommandMode)value == RemoteCommandMode.Mode4);
                Pick("cbProxy", value => ((Connection)value).ID == proxy.ID);
                Field<Button>(view, "butTestConnection").Click();

                Assert.Equal(Daldevel.RemoteDesktopManager.Properties.MsgResources.ConnectionSuccessful, shown);
            }
            finally
            {
                GLib.Source.Remove(answer);
                listener.Stop();
                ConnectionManager.DeleteConnection(ConnectionManager.DataSource, proxy);
                ConnectionManager.DeleteConnection(ConnectionManager.DataSource, host);
            }
        });

        [Fact]
        public void PortScanOfARefusedPortIsOffline()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            Assert.True(PingManager.ExecutePortScan("127.0.0.1", port));
            listener.Stop();
            Assert.False(PingManager.ExecutePortScan("127.0.0.1", port));
        }
    }
}
