using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Gtk;
using Xunit;

namespace Tests
{
    [CollectionDefinition("Gtk", DisableParallelization = true)]
    public class GtkCollection
    {
    }

    /// <summary>
    /// The Gtk.Builder layouts embedded in Client: each loads, and each class that binds widgets
    /// from one finds every bound id with a type its field can hold, and every handler the layout
    /// names. Runs under Xvfb.
    /// </summary>
    [Collection("Gtk")]
    public class LayoutTests
    {
        private const BindingFlags AllMembers = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly object initLock = new object();
        private static bool initialized;

        private static Assembly Client => Assembly.Load("Client");

        internal static void InitGtk()
        {
            lock (initLock)
            {
                if (!initialized)
                {
                    Gtk.Application.Init();
                    // As BuilderHelper does: the layouts keep .NET values in GtkSharpValue columns.
                    _ = (GLib.GType)typeof(object);
                    initialized = true;
                }
            }
        }

        private static string Read(string name)
        {
            using (var stream = Client.GetManifestResourceStream(name))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Layouts are embedded under their class's name, without an extension.
        /// </summary>
        private static Dictionary<string, string> Layouts()
        {
            return Client.GetManifestResourceNames()
                .Where(n => !n.EndsWith(".resources") && !n.EndsWith(".css") && !n.Contains(".Resources.Images."))
                .Select(n => new { Name = n, Text = Read(n) })
                .Where(x => x.Text.Contains("<interface"))
                .ToDictionary(x => x.Name, x => x.Text, StringComparer.OrdinalIgnoreCase);
        }

        private static Builder Load(string xml)
        {
            var builder = new Builder();
            builder.AddFromString(xml);
            return builder;
        }

        private static IEnumerable<Type> ClientTypes()
        {
            try
            {
                return Client.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private static List<FieldInfo> BoundFields(Type type)
        {
            return type.GetFields(AllMembers)
                .Where(f => f.GetCustomAttribute<Builder.ObjectAttribute>() != null)
                .ToList();
        }

        private static string BoundId(FieldInfo field)
        {
            var attribute = field.GetCustomAttribute<Builder.ObjectAttribute>();
            return attribute.Specified ? attribute.Name : field.Name;
        }

        private static bool HasMethod(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.GetMethods(AllMembers).Any(m => m.Name == name))
                {
                    return true;
                }
            }

            return false;
        }

        [Fact]
        public void EveryLayoutLoads() => TestProgram.Invoke(() =>
        {
            InitGtk();
            var layouts = Layouts();
            var failures = new List<string>();

            foreach (var layout in layouts)
            {
                try
                {
                    Load(layout.Value);
                }
                catch (Exception e)
                {
                    failures.Add(layout.Key + ": " + e.Message);
                }
            }

            Assert.NotEmpty(layouts);
            Assert.Empty(failures);
        });

        /// <summary>
        /// A class finds its layout under its own name (a nested class under the class it sits in);
        /// a class that shares another class's file finds the layout that holds all its ids.
        /// </summary>
        [Fact]
        public void EveryBoundFieldAndHandlerIsInItsLayout() => TestProgram.Invoke(() =>
        {
            InitGtk();
            var layouts = Layouts();
            var ids = layouts.ToDictionary(l => l.Key, l => new HashSet<string>(XDocument.Parse(l.Value).Descendants("object")
                .Select(o => (string)o.Attribute("id")).Where(i => i != null)), StringComparer.OrdinalIgnoreCase);
            var classesByLayout = new Dictionary<string, List<Type>>(StringComparer.OrdinalIgnoreCase);
            var failures = new List<string>();

            foreach (var type in ClientTypes())
            {
                var fields = BoundFields(type);
                if (fields.Count == 0)
                {
                    continue;
                }

                var outer = type;
                while (outer.DeclaringType != null)
                {
                    outer = outer.DeclaringType;
                }

                var name = layouts.ContainsKey(outer.FullName)
                    ? outer.FullName
                    : ids.Where(l => fields.All(f => l.Value.Contains(BoundId(f)))).Select(l => l.Key).FirstOrDefault();
                if (name == null)
                {
                    failures.Add(type.FullName + ": no layout");
                    continue;
                }

                if (!classesByLayout.TryGetValue(name, out var classes))
                {
                    classesByLayout[name] = classes = new List<Type>();
                }

                classes.Add(type);

                var builder = Load(layouts[name]);
                foreach (var field in fields)
                {
                    var id = BoundId(field);
                    var widget = builder.GetObject(id);
                    if (widget == null)
                    {
                        failures.Add(type.FullName + "." + field.Name + ": no object '" + id + "' in " + name);
                    }
                    else if (!field.FieldType.IsAssignableFrom(widget.GetType()))
                    {
                        failures.Add(type.FullName + "." + field.Name + ": " + widget.GetType().FullName + " is no " + field.FieldType.FullName);
                    }
                }
            }

            foreach (var entry in classesByLayout)
            {
                var handlers = XDocument.Parse(layouts[entry.Key]).Descendants("signal")
                    .Select(s => (string)s.Attribute("handler")).Distinct();
                foreach (var handler in handlers)
                {
                    if (!entry.Value.Any(t => HasMethod(t, handler)))
                    {
                        failures.Add(entry.Key + ": no method " + handler + " on " + string.Join(", ", entry.Value.Select(t => t.Name)));
                    }
                }
            }

            Assert.True(failures.Count == 0, string.Join("\n", failures));
        });

        /// <summary>
        /// The column types that a renderer's attribute can show.
        /// </summary>
        private static readonly Dictionary<string, string[]> AttributeTypes = new Dictionary<string, string[]>
        {
            ["text"] = new[] { "gchararray", "gint", "guint", "gint64", "gdouble", "gboolean" },
            ["markup"] = new[] { "gchararray" },
            ["pixbuf"] = new[] { "GdkPixbuf" },
            ["active"] = new[] { "gboolean" },
            ["visible"] = new[] { "gboolean" },
            ["sensitive"] = new[] { "gboolean" },
        };

        /// <summary>
        /// Each tree view's and combo's renderers show columns that their model (through its
        /// filters and sorts) has, of a type that the shown property takes.
        /// </summary>
        [Fact]
        public void EveryRendererShowsAModelColumnOfItsType()
        {
            var failures = new List<string>();
            foreach (var layout in Layouts())
            {
                var objects = XDocument.Parse(layout.Value).Descendants("object").Where(o => o.Attribute("id") != null).ToDictionary(o => (string)o.Attribute("id"));
                List<string> Columns(string id)
                {
                    if (!objects.TryGetValue(id, out var model))
                    {
                        return null;
                    }

                    var child = model.Elements("property").FirstOrDefault(p => (string)p.Attribute("name") == "child_model" || (string)p.Attribute("name") == "model");
                    return child != null ? Columns(child.Value) : model.Descendants("column").Select(c => (string)c.Attribute("type")).ToList();
                }

                foreach (var view in objects.Values)
                {
                    var model = view.Elements("property").FirstOrDefault(p => (string)p.Attribute("name") == "model");
                    var columns = model == null ? null : Columns(model.Value);
                    if (columns == null || columns.Count == 0)
                    {
                        continue;
                    }

                    foreach (var attribute in view.Descendants("attribute").Where(a => AttributeTypes.ContainsKey((string)a.Attribute("name"))))
                    {
                        var index = int.Parse(attribute.Value);
                        if (index >= columns.Count || !AttributeTypes[(string)attribute.Attribute("name")].Contains(columns[index]))
                        {
                            failures.Add(layout.Key + ": " + view.Attribute("id").Value + " shows column " + index + " as " + attribute.Attribute("name").Value);
                        }
                    }
                }
            }

            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }

        [Fact]
        public void OnlineDriveSelectorShowsTheDrivesAndCreatesOnlyANamedOne() => TestProgram.Invoke(() =>
        {
            var window = new Client.Windows.Select.OnlineDriveSelectorWindow(new[] { "Ops.dod", "Team vault.dod" });
            var tree = Field<TreeView>(window, "treeView");
            var shown = new List<string>();
            tree.Model.Foreach((model, path, iter) =>
            {
                tree.Columns[0].CellSetCellData(model, iter, false, false);
                shown.Add(((CellRendererText)tree.Columns[0].Cells[0]).Text);
                return false;
            });
            tree.Selection.SelectPath(new TreePath("1"));

            Assert.Equal(new[] { "Ops.dod", "Team vault.dod" }, shown);
            Assert.False(Field<Button>(window, "butCreate").Sensitive);
            Assert.Equal("Team vault.dod", window.DataSourceInfoName);
            window.Destroy();
        });

        [Fact]
        public void ExternalClientListIsTitledAndItsCustomRowTakesATypedCommand() => TestProgram.Invoke(() =>
        {
            var window = new Client.Windows.Select.SelectExternalClientWindow<Daldevel.RemoteDesktopManager.RDPType>(Daldevel.RemoteDesktopManager.RDPType.None, new Daldevel.RemoteDesktopManager.Business.Connection());
            var tree = Field<TreeView>(window, "treeView");
            tree.Selection.SelectPath(new TreePath((tree.Model.IterNChildren() - 1).ToString()));
            Assert.False(Field<Button>(window, "butOk").Sensitive);
            Field<Entry>(window, "txtCustom").Text = "/usr/bin/client";
            Field<Entry>(window, "txtArguments").Text = "$HOST$";

            Assert.Equal("Client", tree.Columns[0].Title);
            Assert.True(Field<Button>(window, "butOk").Sensitive && window.IsCustom);
            window.Destroy();
        });

        /// <summary>
        /// In the external client chooser a double click on the client list accepts its client;
        /// one in the Arguments text, which the modal dialog takes itself while a listed client
        /// greys the text, does not.
        /// </summary>
        [Fact]
        public void ExternalClientListAcceptsADoubleClickThatTheArgumentsTextDoesNot() => TestProgram.Invoke(() =>
        {
            var window = new Client.Windows.Select.SelectExternalClientWindow<Daldevel.RemoteDesktopManager.RDPType>(Daldevel.RemoteDesktopManager.RDPType.None, new Daldevel.RemoteDesktopManager.Business.Connection());
            var tree = Field<TreeView>(window, "treeView");
            window.Show();
            tree.Selection.SelectPath(new TreePath("1"));
            Gtk.Main.DoEvent(DoubleClick(window.Window.Children.First(w => w.UserData == Field<Entry>(window, "txtArguments").Handle)));
            var shownAfterTextClick = window.Visible;
            Gtk.Main.DoEvent(DoubleClick(tree.BinWindow));

            Assert.True(shownAfterTextClick);
            Assert.False(window.Visible || window.IsCustom);
            window.Destroy();

            Gdk.Event DoubleClick(Gdk.Window on)
            {
                var press = (Gdk.EventButton)Gdk.EventHelper.New(Gdk.EventType.TwoButtonPress);
                press.Button = 1;
                press.Window = on;
                Gdk.EventHelper.SetDevice(press, Gdk.Display.Default.DefaultSeat.Pointer);
                return press;
            }
        });

        /// <summary>
        /// The methods that a class's code (its own and its nested and generated types') calls or
        /// takes as a delegate.
        /// </summary>
        private static HashSet<MethodBase> Referenced(Type type)
        {
            var found = new HashSet<MethodBase>();
            foreach (var t in new[] { type }.Concat(type.GetNestedTypes(AllMembers)))
            {
                foreach (var method in t.GetMethods(AllMembers).Cast<MethodBase>().Concat(t.GetConstructors(AllMembers)))
                {
                    var il = method.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
                    for (var i = 0; i + 4 < il.Length; i++)
                    {
                        // call, callvirt, newobj, ldftn, ldvirtftn: a method token follows.
                        var at = il[i] == 0x28 || il[i] == 0x6F || il[i] == 0x73 ? i + 1 : il[i] == 0xFE && (il[i + 1] == 0x06 || il[i + 1] == 0x07) && i + 5 < il.Length ? i + 2 : -1;
                        var token = at < 0 ? 0 : BitConverter.ToInt32(il, at);
                        if (token >> 24 != 0x06 && token >> 24 != 0x0A && token >> 24 != 0x2B)
                        {
                            continue;
                        }

                        try
                        {
                            found.Add(t.Module.ResolveMethod(token, t.IsGenericType ? t.GetGenericArguments() : null, method.IsGenericMethod ? method.GetGenericArguments() : null));
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// A stack's pages are reached through a switcher or sidebar in its layout, or by its
        /// class choosing the page.
        /// </summary>
        [Fact]
        public void ShownCombosOfferChoices() => TestProgram.Invoke(() =>
        {
            var views = new object[]
            {
                new Client.Views.Connections.ConnectionSettings.ARDConnectionSettingsView(new Daldevel.RemoteDesktopManager.Business.Connection { ConnectionType = Daldevel.RemoteDesktopManager.ConnectionType.ARD }),
                new Client.Views.Connections.ConnectionSettings.RDPConnectionSettingsView(new Daldevel.RemoteDesktopManager.Business.Connection { ConnectionType = Daldevel.RemoteDesktopManager.ConnectionType.RDPConfigured }),
                new Client.Views.DataSources.MySQLConnectionView(new MySQLConnectionDataSource(), false),
                new Client.Views.Connections.ConnectionSettings.VNCConnectionSettingsView(new Daldevel.RemoteDesktopManager.Business.Connection { ConnectionType = Daldevel.RemoteDesktopManager.ConnectionType.VNC }),
                new Client.Views.Connections.ConnectionSettings.FileBrowser.NativeFtpConnectionSettingsView(new Daldevel.RemoteDesktopManager.Business.Connection { ConnectionType = Daldevel.RemoteDesktopManager.ConnectionType.NativeFtp })
            };
            foreach (var view in views)
                foreach (var field in view.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(ComboBox)))
                {
                    var combo = (ComboBox)field.GetValue(view);
                    Assert.True(!combo.Visible || combo.Model.IterNChildren() > 0, view.GetType().Name + "." + field.Name);
                }
        });

        /// <summary>
        /// Choosing in a bound field runs the handler that reads it: the Dropbox mode shows its
        /// fields, the PMPro account editor's OK waits for a token, the Keeper picker's OK for a record.
        /// </summary>
        [Fact]
        public void ChoosingInAFieldRunsItsHandler() => TestProgram.Invoke(() =>
        {
            var dropbox = new Client.Views.DataSources.DropboxConnectionView(new DropBoxConnectionDataSource { Mode = Daldevel.RemoteDesktopManager.DropboxMode.Personal }, false);
            Field<ComboBox>(dropbox, "cbDropBoxMode").Active = 0;
            Assert.True(Field<ComboBox>(dropbox, "cbLocalPath").Visible && !Field<Entry>(dropbox, "txtEmail").Visible);

            var pmPro = new Client.Windows.PMPro.PMProAccountEditorWindow(null, new Daldevel.RemoteDesktopManager.Business.PMProToken { UserName = "ann", Workstation = "ws1", Token = "t1" }, false, true);
            Assert.False(Field<Button>(pmPro, "butOk").Sensitive);
            Field<Entry>(pmPro, "txtToken").Text = "t2";
            Assert.True(Field<Button>(pmPro, "butOk").Sensitive);
            pmPro.Destroy();

            Environment.SetEnvironmentVariable("KEEPER_STORE", Path.Combine(TestProgram.Home, "keeper.json"));
            File.WriteAllText(Path.Combine(TestProgram.Home, "keeper.json"), "[{ 'Username': 'me@lab', 'Password': 'master1', 'Records': [{ 'Uid': 'r1', 'Title': 'web' }] }]");
            var (vault, records) = Daldevel.RemoteDesktopManager.Managers.KeeperManager.GetAccounts("me@lab", "master1");
            var keeper = new Client.Windows.Select.SelectKeeperCredentialsWindow(vault, records, "me@lab", "master1");
            Assert.False(Field<Button>(keeper, "butOk").Sensitive);
            Field<TreeView>(keeper, "tvCredTree").Selection.SelectPath(new TreePath("0:0"));
            Assert.True(Field<Button>(keeper, "butOk").Sensitive);
            keeper.Destroy();
        });

        /// <summary>
        /// Ticking a data source's saved box runs its state method: MySQL's always ask password greys
        /// the password and frees the user name change, the server's Office 365 shows the Azure mode,
        /// the private vault's always ask master key greys the master key and is saved with the
        /// online drive type, which its type combo offers.
        /// </summary>
        [Fact]
        public void TickingADataSourceBoxSetsItsFields() => TestProgram.Invoke(() =>
        {
            var mySql = new Client.Views.DataSources.MySQLConnectionView(new MySQLConnectionDataSource(), false);
            Field<CheckButton>(mySql, "chkAlwaysAskPassword").Active = true;
            Assert.True(!Field<Entry>(mySql, "txtPassword").Sensitive && Field<CheckButton>(mySql, "chkAllowChangeUserName").Sensitive);

            var server = new Client.Views.DataSources.RDMSConnectionView(new RDMSConnectionDataSource { PrivateVaultPromptForMasterKeyPassword = false }, false);
            var vault = Field<Client.Views.DataSources.PrivateVaultDataSourceView>(server, "privateVaultView");
            var type = Field<ComboBox>(vault, "cbConnectionType");
            type.Model.Foreach((model, path, iter) => { if ((Daldevel.RemoteDesktopManager.PrivateVaultConnectionType)model.GetValue(iter, 1) == Daldevel.RemoteDesktopManager.PrivateVaultConnectionType.OnlineStorage) type.SetActiveIter(iter); return false; });
            Field<CheckButton>(server, "ckbOffice365").Active = true;
            Field<CheckButton>(vault, "ckbAlwaysAskMasterKey").Active = true;
            var saved = new RDMSConnectionDataSource();
            vault.SaveDataSource(saved);
            Assert.True(Field<ComboBox>(server, "cbAzureInteractiveMode").Visible && !Field<Entry>(server, "txtPassword").Sensitive && !Field<Entry>(vault, "txtMasterKey").Sensitive);
            Assert.True(saved.PrivateVaultPromptForMasterKeyPassword);
        });

        [Fact]
        public void EveryStackHasAWayToItsPages()
        {
            var failures = new List<string>();
            var choose = typeof(Stack).GetMethods().Where(m => m.Name.StartsWith("SetVisibleChild") || m.Name.StartsWith("set_VisibleChild")).ToList();
            foreach (var layout in Layouts())
            {
                var document = XDocument.Parse(layout.Value);
                var switched = document.Descendants("property").Where(p => (string)p.Attribute("name") == "stack").Select(p => p.Value).ToList();
                var type = ClientTypes().FirstOrDefault(t => t.FullName == layout.Key);
                var referenced = type == null ? new HashSet<MethodBase>() : Referenced(type);
                foreach (var stack in document.Descendants("object").Where(o => (string)o.Attribute("class") == "GtkStack" && o.Attribute("id") != null))
                {
                    // Pages added with a title are there to be chosen by it.
                    if (!switched.Contains((string)stack.Attribute("id")) && !(referenced.Intersect(choose).Any() && !referenced.Any(m => m.Name == "AddTitled")))
                    {
                        failures.Add(layout.Key + ": " + stack.Attribute("id").Value);
                    }
                }

                // Each page name that the class switches to is a page of the layout's stacks or one that it adds.
                var pages = document.Descendants("child").Where(c => (string)c.Parent.Attribute("class") == "GtkStack").Select(c => Property(c.Element("packing"), "name"))
                    .Concat(type == null ? new List<string>() : NamesPassedTo(type, typeof(Stack).GetMethods().Where(m => m.Name.StartsWith("Add")).ToList<MethodBase>()));
                failures.AddRange((type == null ? new List<string>() : NamesPassedTo(type, choose.ToList<MethodBase>())).Except(pages).Select(name => layout.Key + ": no page " + name));
            }

            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }

        /// <summary>
        /// The strings that a class's code loads just before it calls one of the given methods.
        /// </summary>
        private static List<string> NamesPassedTo(Type type, ICollection<MethodBase> methods)
        {
            var names = new List<string>();
            foreach (var t in new[] { type }.Concat(type.GetNestedTypes(AllMembers)))
            {
                foreach (var method in t.GetMethods(AllMembers).Cast<MethodBase>().Concat(t.GetConstructors(AllMembers)))
                {
                    var il = method.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
                    for (var i = 0; i + 4 < il.Length; i++)
                    {
                        try
                        {
                            // call or callvirt of one of the methods; ldstr before it.
                            if ((il[i] == 0x28 || il[i] == 0x6F) && methods.Contains(t.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1))))
                            {
                                names.AddRange(Enumerable.Range(Math.Max(0, i - 16), Math.Min(i, 16)).Where(j => j + 5 <= i && il[j] == 0x72 && il[j + 4] == 0x70).Select(j => t.Module.ResolveString(BitConverter.ToInt32(il, j + 1))));
                            }
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
            }

            return names;
        }

        private static string Property(XElement element, string name) => element?.Elements("property").FirstOrDefault(p => (string)p.Attribute("name") == name)?.Value;

        /// <summary>
        /// A label, or beside the field (not above it) a check or radio button's own text.
        /// </summary>
        private static bool IsLabel(XElement widget, bool beside) => (string)widget?.Attribute("class") == "GtkLabel"
            || beside && new[] { "GtkCheckButton", "GtkRadioButton" }.Contains((string)widget?.Attribute("class")) && Property(widget, "label") != null;

        private static int Attach(XElement child, string name) => int.TryParse(Property(child.Element("packing"), name), out var value) ? value : 0;

        /// <summary>
        /// A label stands before the widget in its box, left of it in its grid row or above it in
        /// its column; or the widget is its frame's content, its notebook's page or the titled page
        /// of a stack that a switcher shows; or, first in its container or a page of a stack, its
        /// container is labelled so.
        /// </summary>
        private static bool Labelled(XElement widget)
        {
            var child = widget.Parent;
            var container = child?.Parent;
            if (child?.Name != "child" || container?.Name != "object")
            {
                return false;
            }

            var siblings = container.Elements("child").Where(c => c.Attribute("type") == null).ToList();
            var index = siblings.IndexOf(child);
            var left = Attach(child, "left_attach");
            var top = Attach(child, "top_attach");
            var grid = (string)container.Attribute("class") == "GtkGrid";
            return container.Elements("child").Any(c => (string)c.Attribute("type") == "label" && IsLabel(c.Element("object"), true))
                || (string)container.Attribute("class") == "GtkNotebook" || Property(child.Element("packing"), "title") != null && container.Document.Descendants("property").Any(p => (string)p.Attribute("name") == "stack" && p.Value == (string)container.Attribute("id"))
                || (grid ? siblings.Any(c => IsLabel(c.Element("object"), Attach(c, "top_attach") == top) && (Attach(c, "top_attach") == top && Attach(c, "left_attach") < left || Attach(c, "left_attach") == left && Attach(c, "top_attach") == top - 1))
                    : index > 0 && IsLabel(siblings[index - 1].Element("object"), Property(container, "orientation") != "vertical"))
                || (index == 0 || (string)container.Attribute("class") == "GtkStack") && Labelled(container);
        }

        /// <summary>
        /// Every visible field that a user types in or chooses from has a label near it (a
        /// placeholder is no label).
        /// </summary>
        [Fact]
        public void EveryFieldHasALabel()
        {
            var fields = new[] { "GtkEntry", "GtkSpinButton", "GtkComboBox", "GtkComboBoxText", "GtkTextView", "GtkFileChooserButton", "GtkColorButton", "GtkFontButton" };
            var failures = new List<string>();
            foreach (var layout in Layouts())
            {
                var objects = XDocument.Parse(layout.Value, LoadOptions.SetLineInfo).Descendants("object").ToList();
                var named = objects.Select(o => Property(o, "mnemonic_widget")).Where(n => n != null).ToList();
                failures.AddRange(objects.Where(o => fields.Contains((string)o.Attribute("class")) && Property(o, "visible") == "True" && Property(o, "editable") != "False"
                        && o.Parent.Attribute("internal-child") == null && !named.Contains((string)o.Attribute("id")) && !Labelled(o))
                    .Select(o => layout.Key + ":" + ((System.Xml.IXmlLineInfo)o).LineNumber + " " + ((string)o.Attribute("id") ?? (string)o.Attribute("class"))));
            }

            Assert.True(failures.Count == 0, failures.Count + " fields with no label:\n" + string.Join("\n", failures));
        }

        /// <summary>
        /// Each handler method of a class that binds a layout (a method taking a sender and
        /// event arguments) is connected: its layout names it in a signal, or its code hands it
        /// to an event or calls it.
        /// </summary>
        [Fact]
        public void EveryHandlerMethodIsConnected() => TestProgram.Invoke(() =>
        {
            var layouts = Layouts();
            var failures = new List<string>();
            foreach (var type in ClientTypes().Where(t => layouts.ContainsKey(t.FullName) && BoundFields(t).Count > 0))
            {
                var signals = XDocument.Parse(layouts[type.FullName]).Descendants("signal").Select(x => (string)x.Attribute("handler")).ToList();
                var referenced = Referenced(type);
                foreach (var method in type.GetMethods(AllMembers).Where(m => !m.IsVirtual && !m.Name.Contains("<")))
                {
                    var parameters = method.GetParameters();
                    if (parameters.Length == 2 && parameters[0].ParameterType == typeof(object) && typeof(EventArgs).IsAssignableFrom(parameters[1].ParameterType)
                        && !signals.Contains(method.Name) && !referenced.Contains(method))
                    {
                        failures.Add(type.FullName + "." + method.Name);
                    }
                }
            }

            Assert.True(failures.Count == 0, failures.Count + " not connected:\n" + string.Join("\n", failures));
        });

        private static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        /// <summary>
        /// The locked screen's password and the data source editors' password and master key
        /// start hidden.
        /// </summary>
        /// <summary>
        /// The Backup tab of the file data sources reads its title from its resource key.
        /// </summary>
        [Fact]
        public void BackupTabShowsItsTitle() => TestProgram.Invoke(() =>
        {
            var view = new Client.Views.DataSources.SQLiteConnectionView(new SQLiteConnectionDataSource(), false);
            Assert.Equal("Backup", ((Label)Field<Notebook>(view, "notebook").GetTabLabel(Field<Widget>(view, "backupView"))).Text);
        });

        /// <summary>
        /// The Backup tab shows only the fields of the chosen mode.
        /// </summary>
        [Fact]
        public void BackupTabShowsTheFieldsOfItsMode() => TestProgram.Invoke(() =>
        {
            string[] Shown(Daldevel.RemoteDesktopManager.Business.BackupConnectionType mode)
            {
                var dataSource = new XmlConnectionDataSource { BackupConnectionType = mode, BackupDirectory = "/tmp", BackupFileName = "nightly", OnlineBackupDataSourceName = "office" };
                var view = new Client.Views.DataSources.BackupDataSourceView(dataSource);
                view.LoadDataSource(dataSource);
                var stack = Field<Stack>(view, "stackBackup");
                return new[] { "txtFolder", "txtFilename", "txtMasterKey", "txtBackupName" }.Where(f => stack.Visible && Field<Widget>(view, f).IsAncestor(stack.VisibleChild)).ToArray();
            }

            Assert.Empty(Shown(Daldevel.RemoteDesktopManager.Business.BackupConnectionType.None));
            Assert.Equal(new[] { "txtFolder", "txtFilename", "txtMasterKey" }, Shown(Daldevel.RemoteDesktopManager.Business.BackupConnectionType.File));
            Assert.Equal(new[] { "txtBackupName" }, Shown(Daldevel.RemoteDesktopManager.Business.BackupConnectionType.Online));
        });

        /// <summary>
        /// In the recovery codes window Add and Edit open their popovers at their buttons, the
        /// first Add's OK waits for a code, and closing Edit writes the edited code.
        /// </summary>
        [Fact]
        public void RecoveryCodesAddAndEditShowAndKeepTheCode() => TestProgram.Invoke(() =>
        {
            var window = new Client.Windows.RecoveryCodesWindow(null);
            window.Show();
            var buttons = Descendants(window).OfType<Button>().ToList();
            buttons.Single(b => b.Name == "butAdd").Click();
            var addShown = Field<Popover>(window, "popAdd").IsMapped;
            var okWithoutCode = Field<Button>(window, "butOkAdd").Sensitive;
            Field<Client.Views.Controls.PasswordEntry>(window, "txtCodeAdd").Password = "40129";
            Field<Button>(window, "butOkAdd").Click();
            buttons.Single(b => b.Name == "butEdit").Click();
            var editShown = Field<Popover>(window, "popEdit").IsMapped;
            Field<Client.Views.Controls.PasswordEntry>(window, "txtCodeEdit").Password = "77310";
            Field<Button>(window, "butCloseEdit").Click();

            Assert.True(addShown && editShown);
            Assert.False(okWithoutCode);
            Assert.Equal("77310", window.OTPRecoveryCodes.Single().Code);
            window.Destroy();
        });

        /// <summary>
        /// The delete log window's date popover sets the date of the button it opened from when
        /// it closes.
        /// </summary>
        [Fact]
        public void DeleteLogDatePopoverSetsItsDateWhenClosed() => TestProgram.Invoke(() =>
        {
            var window = new Client.Windows.DeleteLogWindow(new List<string>());
            window.Show();
            Field<Button>(window, "butMaxDate").Click();
            Field<Calendar>(window, "calDateSelection").Date = new DateTime(2026, 3, 9);
            Field<Popover>(window, "popDateSelection").Popdown();

            Assert.Equal(new DateTime(2026, 3, 9).ToShortDateString(), Field<Button>(window, "butMaxDate").Label);
            window.Destroy();
        });

        /// <summary>
        /// The yes/no/cancel dialog shows its informative line only when it is given one.
        /// </summary>
        [Fact]
        public void YesNoCancelDialogShowsNoEmptyInformativeLine() => TestProgram.Invoke(() =>
        {
            var dialog = new Client.Windows.YesNoCancelMessageDialog(null, "Save the changes?");
            dialog.Show();
            Assert.False(Field<Label>(dialog, "lblInformative").Visible);
            dialog.Destroy();
        });

        /// <summary>
        /// The user name and password prompt's and the password prompt's windows are titled with the
        /// title their caller gives.
        /// </summary>
        [Fact]
        public void LoginPromptWindowShowsItsTitle() => TestProgram.Invoke(() =>
        {
            var prompt = new Client.Views.Login.LoginUsernamePasswordView("VMware login", null);
            prompt.Show();
            Assert.Equal("VMware login", prompt.Title);
            prompt.Destroy();
            var passwordPrompt = new Client.Views.Login.LoginPasswordView("SSH login", null);
            Assert.Equal("SSH login", passwordPrompt.Title);
            passwordPrompt.Destroy();
        });

        /// <summary>
        /// The MySQL login prompt names its user name box, as it does its schema and password
        /// (the title above the box is no name, which the layout rule takes for one).
        /// </summary>
        [Fact]
        public void MySqlLoginPromptNamesTheUserName() => TestProgram.Invoke(() =>
        {
            var prompt = new Client.Views.Login.MySQLLoginView(false);
            var userName = Field<Entry>(prompt, "txtUsername");
            var boxed = ((Box)userName.Parent).Children.ToList();
            Assert.Equal(Daldevel.RemoteDesktopManager.Properties.UIResources.lblUserName, ((Label)boxed[boxed.IndexOf(userName) - 1]).Text);
            prompt.Destroy();
        });

        /// <summary>
        /// A password field's reveal button says what its next click does.
        /// </summary>
        [Fact]
        public void PasswordRevealButtonTooltipFollowsTheField() => TestProgram.Invoke(() =>
        {
            var prompt = new Client.Views.Login.LoginUsernamePasswordView(null, null);
            prompt.Show();
            var reveal = Descendants(prompt).OfType<Client.Views.Controls.PasswordVisibilityButton>().Single();
            reveal.Click();
            Assert.Equal(Daldevel.RemoteDesktopManager.Properties.UIResources.lblHidePassword, reveal.TooltipText);
            prompt.Destroy();
        });

        /// <summary>
        /// Typing into a hidden password shows its warning, which closes itself and so lets the
        /// next warning show.
        /// </summary>
        [Fact]
        public void HiddenPasswordWarningClosesForTheNext()
        {
            var prompt = TestProgram.Invoke(() => new Client.Views.Login.LoginUsernamePasswordView(null, null, "u", "secret"));
            TestProgram.Invoke(() =>
            {
                prompt.Show();
                var position = 0;
                Field<Client.Views.Controls.PasswordEntry>(prompt, "txtPassword").InsertText("x", ref position);
            });
            bool InUse() => TestProgram.Invoke(() => global::Client.Views.Controls.NotificationBox.InUse);
            Assert.True(InUse());
            for (var i = 0; i < 50 && InUse(); i++)
            {
                System.Threading.Thread.Sleep(100);
            }

            Assert.False(InUse());
            TestProgram.Invoke(prompt.Destroy);
        }

        /// <summary>
        /// A warning closed by a click elsewhere before it fades stops its timer, which would
        /// otherwise start the fade on the destroyed popover.
        /// </summary>
        [Fact]
        public void WarningClosedBeforeItFadesStopsItsTimer() => TestProgram.Invoke(() =>
        {
            var window = new Window("warning") { Child = new Button("x") };
            window.ShowAll();
            var warning = new Client.Views.Controls.NotificationBox("warning") { RelativeTo = window.Child };
            warning.Popup();
            warning.Popdown();
            Assert.False(Field<System.Timers.Timer>(warning, "timer").Enabled);
            window.Destroy();
        });

        [Fact]
        public void PasswordsStartHidden() => TestProgram.Invoke(() =>
        {
            var locked = new Client.Views.LockedScreenView();
            var xml = new Client.Views.DataSources.XmlConnectionView(new Daldevel.RemoteDesktopManager.Business.DataSources.XmlConnectionDataSource(), false);
            var server = new Client.Views.DataSources.RDMSConnectionView(new Daldevel.RemoteDesktopManager.Business.DataSources.RDMSConnectionDataSource(), false);

            Assert.False(Field<Entry>(locked, "txtPassword").Visibility);
            Assert.False(Field<Entry>(xml, "txtMasterKey").Visibility);
            Assert.False(Field<Entry>(server, "txtPassword").Visibility);
        });

        /// <summary>
        /// The locked screen leaves no button above it to press, a refresh of the view (as a
        /// search makes) included: the main menu's Options would turn the lock password off, Quick
        /// connect would open a session. Unlocking gives them back.
        /// </summary>
        [Fact]
        public void LockedScreenLeavesNoButtonAboveIt() => TestProgram.Invoke(() =>
        {
            var main = Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain;
            Widget options = Field<List<Client.Views.Controls.ActionButton>>(Field<Client.Menus.MainMenu>(main, "mainMenu"), "actionButtons")
                .Single(b => b.ActionState == Daldevel.RemoteDesktopManager.Managers.ActionStateManager.OptionsState);
            var quickConnect = Field<Button>(main, "butQuickConnect");
            main.Lock();
            main.RefreshView(false);
            var locked = (options.IsSensitive, quickConnect.IsSensitive);
            main.Unlock();

            Assert.Equal(((false, false), true, true), (locked, options.IsSensitive, quickConnect.IsSensitive));
        });

        /// <summary>
        /// The main menu's Status button shows only when one of its items does: with the root
        /// of a local data source chosen, none applies.
        /// </summary>
        [Fact]
        public void MainMenuStatusShowsOnlyWithAnItemOfIt() => TestProgram.Invoke(() =>
        {
            var menu = Field<Client.Menus.MainMenu>(Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain, "mainMenu");
            menu.SetControlStates();

            var status = Descendants(menu).OfType<MenuButton>().Single(b => b.Popover == Field<Popover>(menu, "statusSubmenu"));
            Assert.Equal(Descendants(status.Popover).OfType<Button>().Any(b => b.Visible), status.Visible);
        });

        /// <summary>
        /// A pattern typed under the pattern generator's Pattern label is the pattern saved.
        /// </summary>
        [Fact]
        public void PatternTypedIsThePatternSaved() => TestProgram.Invoke(() =>
        {
            var view = new Client.Views.PasswordGenerator.PasswordGeneratorPatternView(new Daldevel.RemoteDesktopManager.Business.PasswordConfiguration());
            Field<Entry>(view, "txtPattern").Text = "ULLdd";
            var saved = new Daldevel.RemoteDesktopManager.Business.PasswordConfiguration();

            view.SaveToPasswordConfiguration(saved);

            Assert.Equal("ULLdd", saved.Pattern);
        });

        /// <summary>
        /// The advanced generator's settings loaded and saved again keep the custom characters'
        /// minimum and the brackets' minimum each its own.
        /// </summary>
        [Fact]
        public void AdvancedGeneratorKeepsTheCustomCharactersMinimum() => TestProgram.Invoke(() =>
        {
            var loaded = new Daldevel.RemoteDesktopManager.Business.PasswordConfiguration { IncludeBrackets = true, BracketsMin = 1, CustomCharacters = "xyz", CustomCharactersMin = 3 };
            var view = new Client.Views.PasswordGenerator.PasswordGeneratorAdvancedSettingsView(loaded);
            view.LoadPasswordConfigurationIntoView(loaded);
            var saved = new Daldevel.RemoteDesktopManager.Business.PasswordConfiguration();

            view.SaveToPasswordConfiguration(saved);

            Assert.Equal(new[] { 1, 3 }, new[] { saved.BracketsMin, saved.CustomCharactersMin });
        });

        /// <summary>
        /// The advanced generator's XML box shows what was loaded, and saving twice keeps the XML
        /// characters in the exclusion list once.
        /// </summary>
        [Fact]
        public void AdvancedGeneratorKeepsTheXmlSetting() => TestProgram.Invoke(() =>
        {
            var loaded = new Daldevel.RemoteDesktopManager.Business.PasswordConfiguration { XmlCompliant = true };
            var view = new Client.Views.PasswordGenerator.PasswordGeneratorAdvancedSettingsView(loaded);
            view.LoadPasswordConfigurationIntoView(loaded);
            var saved = new Daldevel.RemoteDesktopManager.Business.PasswordConfiguration();

            view.SaveToPasswordConfiguration(saved);
            view.SaveToPasswordConfiguration(saved);

            Assert.Equal((true, "&<>'\""), (saved.XmlCompliant, saved.ExcludeCharacters));
        });

        /// <summary>
        /// A window sent to the primary monitor goes to that monitor's corner.
        /// </summary>
        [Fact]
        public void WindowSentToAMonitorIsTheWindowMoved() => TestProgram.Invoke(() =>
        {
            var window = new Gtk.Window("moved");
            window.Move(300, 200);
            window.ShowAll();
            try
            {
                Daldevel.RemoteDesktopManager.Kernel.Kernel.ScreenHelperService.MoveToDisplayMonitor(Daldevel.RemoteDesktopManager.Extensions.ToIWindow(window.Window), Daldevel.RemoteDesktopManager.DisplayMonitor.PrimaryScreen);
                window.Window.GetOrigin(out var x, out var y);

                Assert.Equal((0, 0), (x, y));
            }
            finally
            {
                window.Destroy();
            }
        });

        /// <summary>
        /// The preferences window shows one page at a time: choosing a page clears the others.
        /// </summary>
        [Fact]
        public void PreferencesPagesAreChosenOneAtATime() => TestProgram.Invoke(() =>
        {
            var window = new Client.Windows.PreferencesWindow();
            var pages = Descendants(window).OfType<ToggleButton>().Where(b => b.Parent == Field<Stack>(window, "stkSettingsCategory").Parent).ToList();
            try
            {
                pages.Last().Active = true;

                Assert.Single(pages, b => b.Active);
                Assert.Equal("advancedPreferences", Field<Stack>(window, "stkSettingsCategory").VisibleChildName);
            }
            finally
            {
                window.Destroy();
            }
        });

        internal static IEnumerable<Widget> Descendants(Widget widget)
        {
            yield return widget;
            if (widget is Container container)
            {
                foreach (var child in container.Children.SelectMany(Descendants))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// The main menu's popovers are reached only through the menu buttons on its pages: each
        /// opens from one and holds buttons.
        /// </summary>
        [Fact]
        public void EveryMainMenuPopoverOpensFromAPageAndHoldsButtons() => TestProgram.Invoke(() =>
        {
            InitGtk();
            var layout = Layouts()["Client.Menus.MainMenu"];
            var builder = Load(layout);
            var menuButtons = Descendants((Widget)builder.GetObject("MainWidget")).OfType<MenuButton>().ToList();
            var popoverIds = XDocument.Parse(layout).Root.Elements("object")
                .Where(o => ((string)o.Attribute("class")).StartsWith("GtkPopover")).Select(o => (string)o.Attribute("id"));
            var failures = new List<string>();

            foreach (var id in popoverIds)
            {
                var popover = (Popover)builder.GetObject(id);
                if (!menuButtons.Any(b => b.Popover == popover))
                {
                    failures.Add(id + ": no menu button opens it");
                }

                if (!Descendants(popover).OfType<Button>().Any())
                {
                    failures.Add(id + ": holds no button");
                }
            }

            Assert.True(failures.Count == 0, string.Join("\n", failures));
        });

        /// <summary>
        /// A refresh of the vault tree, as a rename or a favorite change from the menu runs it: the
        /// tree keeps every entry, so the entry stays selectable.
        /// </summary>
        [Fact]
        public void VaultTreeKeepsItsEntriesWhenItRefreshes() => TestProgram.Invoke(() =>
        {
            var entry = new Daldevel.RemoteDesktopManager.Business.Connection { ID = Guid.NewGuid(), Name = "layout-entry", ConnectionType = Daldevel.RemoteDesktopManager.ConnectionType.SSHShell };
            Daldevel.RemoteDesktopManager.Managers.ConnectionManager.DataSource.SaveConnection(entry);
            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.RefreshView(false);
            var tree = (Client.Views.Controls.ConnectionTreeView)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain.TreeSource;

            tree.RefreshView(false);
            tree.SelectConnection(entry);
            Assert.Equal(entry.ID, tree.CurrentConnection?.ID);
        });

        /// <summary>
        /// What a caller hands a constructor: an empty text, list or value, a new item of the
        /// parameter's class (or of its first concrete class) made with its shortest constructor
        /// and its texts filled, and no parent window or callback.
        /// </summary>
        private static object Argument(Type type, int depth = 0)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
            {
                return string.Empty;
            }

            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }

            if (type.IsGenericType && type.GetGenericArguments().Length == 1)
            {
                var list = typeof(List<>).MakeGenericType(type.GetGenericArguments());
                if (type.IsAssignableFrom(list))
                {
                    return Activator.CreateInstance(list);
                }
            }

            if (depth > 2 || typeof(Widget).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type))
            {
                return null;
            }

            var concrete = type.IsAbstract || type.IsInterface
                ? type.Assembly.GetTypes().FirstOrDefault(t => type.IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && !typeof(Widget).IsAssignableFrom(t) && t.GetConstructors().Any())
                : type;
            var constructor = concrete?.GetConstructors().OrderBy(c => c.GetParameters().Length).FirstOrDefault();
            try
            {
                var parameters = constructor?.GetParameters() ?? new ParameterInfo[0];
                var arguments = parameters.Select(p => Argument(p.ParameterType, depth + 1)).ToArray();
                if (parameters.Where((p, i) => p.ParameterType.IsInterface && arguments[i] == null).Any())
                {
                    return null;
                }

                var value = constructor?.Invoke(arguments);
                foreach (var text in concrete?.GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0) ?? Enumerable.Empty<PropertyInfo>())
                {
                    if (text.GetValue(value) == null)
                    {
                        text.SetValue(value, string.Empty);
                    }
                }

                return value;
            }
            catch (TargetInvocationException)
            {
                return null;
            }
        }

        private static readonly object[] NotHere = new object[0];

        /// <summary>
        /// What the callers of a class hand it where an empty value is refused before it opens;
        /// NotHere for a class that no caller can open here; else null.
        /// </summary>
        private static object[] CallersArguments(Type type)
        {
            switch (type.Name)
            {
                // Their callers open them after a sign-in to the password server (DPSCredentialSettingsView)
                // or the portal (PassPortalReader), which are not here.
                case "SelectDPSCredentialEntryWindow":
                case "SelectPassPortalPasswordEntryWindow":
                // It pings the fixed network that its code names as it opens.
                case "SelectComputerWindow":
                    return NotHere;
                // PreferencesWindow hands it one page or more.
                case "PagedPreferencesView":
                    return new object[] { string.Empty, new Client.Views.Preferences.BasePreferencesView[] { new Client.Views.Preferences.AdvancedPreferences.AdvancedPreferencesView() } };
                // PasswordStateCredentialSettingsView opens them with a server URL only; nothing answers there.
                case "SelectPasswordstatePasswordEntryWindow":
                case "SelectPasswordstatePasswordListEntryWindow":
                    return new object[] { new Daldevel.RemoteDesktopManager.Business.CredentialsConnection { PasswordstateWebUrl = "http://127.0.0.1" } };
                // The browse and the resolvers open them with a login that signs in to the vault's stand-in.
                case "SelectTrueKeyEntryWindow":
                    File.WriteAllText(CreateFolder(PasswordManagerAccess.LocalStore.GetFileName("truekey")), "[{\"Username\":\"u\",\"Password\":\"p\",\"Accounts\":[{\"Id\":\"1\",\"Name\":\"a\"}]}]");
                    return new object[] { new Daldevel.RemoteDesktopManager.Business.CredentialsConnection { TrueKeyEmail = "u", TrueKeyPassword = "p" } };
                case "SelectZohoVaultEntryWindow":
                    File.WriteAllText(CreateFolder(PasswordManagerAccess.LocalStore.GetFileName("zohovault")), "[{\"Username\":\"u\",\"Password\":\"p\",\"Accounts\":[{\"Id\":\"1\",\"Name\":\"a\"}]}]");
                    return new object[] { "u", "p", string.Empty };
                case "SelectTeamPassEntryWindow":
                    File.WriteAllText(CreateFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Stubs", "teampass.json")), "[{\"Uri\":\"h\",\"ApiKey\":\"k\",\"Folders\":[{\"ID\":\"1\",\"Title\":\"f\",\"Items\":[{\"ID\":\"2\",\"Label\":\"a\"}]}]}]");
                    return new object[] { "h", "k", "u" };
                // DataSourceConnectionFactory hands each view a data source of its own kind.
                case "MySQLConnectionView":
                    return new object[] { new Daldevel.RemoteDesktopManager.Business.DataSources.MySQLConnectionDataSource(), false };
                case "SQLServerConnectionView":
                    return new object[] { new Daldevel.RemoteDesktopManager.Business.DataSources.SQLServerConnectionDataSource(), false };
                case "RDMOConnectionView":
                    return new object[] { new Daldevel.RemoteDesktopManager.Business.DataSources.RDMOConnectionDataSource(), false };
                // An existing folder's Group is its own path.
                case "GroupGeneralSettingsView":
                    return new object[] { new Daldevel.RemoteDesktopManager.Business.Connection { ConnectionType = Daldevel.RemoteDesktopManager.ConnectionType.Group, Name = "folder", Group = "parent\\folder" }, false };
                default:
                    return null;
            }
        }

        private static string CreateFolder(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            return file;
        }

        /// <summary>
        /// Each window and view class that binds a layout is created through its public
        /// constructor with its callers' kind of arguments, shown and closed; neither its
        /// constructor nor a handler that runs as it shows may throw.
        /// </summary>
        [Fact]
        public void EveryWindowAndViewIsCreatedAndShown() => ShowEachWindowAndView(null);

        [DllImport("libgobject-2.0.so.0")]
        private static extern uint g_signal_lookup(string name, IntPtr type);

        [DllImport("libgobject-2.0.so.0")]
        private static extern bool g_signal_has_handler_pending(IntPtr instance, uint signal, uint detail, bool mayBeBlocked);

        /// <summary>
        /// Each plain button that a window or view shows as its class binds it (in its popovers
        /// too) runs something when clicked: a handler, its action or its dialog's response. A
        /// class that hands its button to its callers (a Button property or a Clicked event) is
        /// left to them.
        /// </summary>
        [Fact]
        public void EveryShownButtonRunsSomething() => ShowEachWindowAndView(widget => widget.GetType().GetProperties().Any(p => p.PropertyType == typeof(Button)) || widget.GetType().GetEvent("Clicked", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly) != null
            ? Enumerable.Empty<string>()
            : BoundFields(widget.GetType()).Select(f => f.GetValue(widget)).OfType<Popover>().Prepend(widget).SelectMany(Descendants).OfType<Button>()
                .Where(b => b.GetType() == typeof(Button) && b.ActionName == null && !g_signal_has_handler_pending(b.Handle, g_signal_lookup("clicked", Button.GType.Val), 0, false) && Shown(b))
                .Select(b => BoundFields(widget.GetType()).FirstOrDefault(f => f.GetValue(widget) == b)?.Name ?? b.Label));

        /// <summary>
        /// The widget and its containers up to its popover or window are visible.
        /// </summary>
        private static bool Shown(Widget widget) => widget == null || widget is Popover || widget.Visible && Shown(widget.Parent);

        /// <summary>
        /// Creates each window and view class that binds a layout, shows it and hands it to check.
        /// </summary>
        private static void ShowEachWindowAndView(Func<Widget, IEnumerable<string>> check) => TestProgram.Invoke(() =>
        {
            InitGtk();
            var failures = new List<string>();
            var current = string.Empty;
            Widget shown = null;
            GLib.UnhandledExceptionHandler handler = args =>
            {
                args.ExitApplication = false;
                failures.Add(current + ": " + args.ExceptionObject);
            };
            GLib.ExceptionManager.UnhandledException += handler;

            // A value that its model's column or its renderer cannot hold is only logged.
            GLib.LogFunc mismatch = (domain, level, message) =>
            {
                if (message.Contains("Unable to convert") || message.Contains("unable to set property"))
                {
                    failures.Add(current + ": " + message);
                }
            };
            var logHandlers = new[] { "Gtk", "GLib-GObject" }.ToDictionary(d => d, d => GLib.Log.SetLogHandler(d, GLib.LogLevelFlags.Warning | GLib.LogLevelFlags.Critical, mismatch));

            // A message that a class runs as it opens is closed and counted.
            var closer = GLib.Timeout.Add(300, () =>
            {
                foreach (var dialog in Gtk.Window.ListToplevels().OfType<Dialog>().Where(d => d.Visible && d != shown))
                {
                    failures.Add(current + ": ran " + dialog.GetType().Name + " \"" + ((dialog as MessageDialog)?.Text ?? dialog.Title) + "\"");
                    dialog.Respond(ResponseType.DeleteEvent);
                }

                return true;
            });

            try
            {
                foreach (var type in ClientTypes().Where(t => typeof(Widget).IsAssignableFrom(t) && t != typeof(global::Client.Windows.MainWindow) && !t.IsAbstract && !t.ContainsGenericParameters && BoundFields(t).Count > 0).OrderBy(t => t.FullName))
                {
                    current = type.FullName;
                    var constructor = type.GetConstructors().OrderBy(c => c.GetParameters().Length).FirstOrDefault();
                    if (constructor == null)
                    {
                        continue;
                    }

                    // A class whose caller hands it a live session view (an interface that only
                    // views implement), or only opens it after a sign-in to a server that is not
                    // here (its stand-in refuses), is not created here.
                    var arguments = CallersArguments(type) ?? constructor.GetParameters().Select(p => Argument(p.ParameterType)).ToArray();
                    if (arguments == NotHere || constructor.GetParameters().Where((p, i) => arguments[i] == null && !typeof(Widget).IsAssignableFrom(p.ParameterType) && !typeof(Delegate).IsAssignableFrom(p.ParameterType)).Any())
                    {
                        continue;
                    }

                    try
                    {
                        shown = null;
                        var widget = shown = (Widget)constructor.Invoke(arguments);
                        widget.Show();
                        while (Gtk.Application.EventsPending())
                        {
                            Gtk.Application.RunIteration();
                        }

                        failures.AddRange(check?.Invoke(widget).Select(b => current + ": " + b) ?? Enumerable.Empty<string>());
                        widget.Destroy();
                    }
                    catch (Exception e)
                    {
                        failures.Add(current + ": " + (e is TargetInvocationException ? e.InnerException : e));
                    }
                }
            }
            finally
            {
                GLib.ExceptionManager.UnhandledException -= handler;
                GLib.Source.Remove(closer);
                foreach (var logHandler in logHandlers)
                {
                    GLib.Log.RemoveLogHandler(logHandler.Key, logHandler.Value);
                }
            }

            Assert.True(failures.Count == 0, failures.Count + " failed:\n" + string.Join("\n", failures));
        });

        /// <summary>
        /// The data source options window, the key generator and the data source window with each
        /// kind of data source (as the options window's Add opens it) fit the 1600x1000 screen at
        /// their natural size: a long page scrolls instead of growing its window.
        /// </summary>
        [Fact]
        public void DataSourceWindowsFitTheScreen() => TestProgram.Invoke(() =>
        {
            InitGtk();
            var kinds = new[] { typeof(SQLiteConnectionDataSource), typeof(XmlConnectionDataSource), typeof(MySQLConnectionDataSource), typeof(MariaDBConnectionDataSource), typeof(SQLServerConnectionDataSource), typeof(HubConnectionDataSource), typeof(HubPersonalConnectionDataSource), typeof(RDMSConnectionDataSource), typeof(RDMOConnectionDataSource), typeof(DaldevelOnlineDriveConnectionDataSource), typeof(DropBoxConnectionDataSource), typeof(GoogleDriveConnectionDataSource) };
            var windows = kinds.Select(kind =>
            {
                var dataSource = (BaseConnectionDataSource)Activator.CreateInstance(kind);
                if (dataSource.DefaultSettingsRequired)
                {
                    dataSource.SetDefaultSettings();
                }

                return (Gtk.Window)new global::Client.Windows.DataSourceWindow(dataSource);
            }).Concat(new Gtk.Window[] { new global::Client.Windows.DataSourceOptionsWindow(), new global::Client.Windows.SSHKeyGeneratorWindow(new Daldevel.RemoteDesktopManager.Business.Connection()) });
            var failures = new List<string>();

            foreach (var window in windows)
            {
                window.Show();
                window.GetPreferredWidth(out _, out var width);
                window.GetPreferredHeight(out _, out var height);
                if (width > 1600 || height > 1000)
                {
                    failures.Add(window.GetType().Name + " " + window.Title + ": " + width + "x" + height);
                }

                window.Destroy();
            }

            Assert.True(failures.Count == 0, string.Join("\n", failures));
        });

        /// <summary>
        /// The web browser's toolbar is one row above the page, not a column of its buttons.
        /// </summary>
        [Fact]
        public void WebBrowserToolbarIsOneRow() => TestProgram.Invoke(() =>
        {
            new global::Client.Views.Controls.WebBrowserToolbar().GetPreferredHeight(out _, out var height);
            Assert.True(height < 100, "toolbar height " + height);
        });
    }
}
