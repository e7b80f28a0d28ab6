using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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

        private static IEnumerable<Widget> Descendants(Widget widget)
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
        public void EveryWindowAndViewIsCreatedAndShown() => TestProgram.Invoke(() =>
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
    }
}
