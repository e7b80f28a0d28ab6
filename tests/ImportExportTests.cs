using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Import and export, the update check and the start's second phase, through the program's
    /// managers as the client calls them, with a client pushed and options loaded in a fresh HOME.
    /// </summary>
    [Collection("Gtk")]
    public class ImportExportTests
    {
        private static readonly object initLock = new object();
        private static bool started;
        private static string home;

        private static void Start()
        {
            lock (initLock)
            {
                if (started)
                {
                    return;
                }

                started = true;
                home = Path.Combine(Path.GetTempPath(), "ie-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(home);
                Environment.SetEnvironmentVariable("HOME", home);
                Gtk.Application.Init();
                Daldevel.RemoteDesktopManager.Services.Application.Initialise();
                Daldevel.RemoteDesktopManager.ServiceInitializer.Initialize();
                Daldevel.RemoteDesktopManager.Services.Application.PushClient(new Client.LinuxClient());
                Daldevel.RemoteDesktopManager.Kernel.Kernel.ApplicationService.InitializePhaseOne(new string[0]);
                UIManager.RegisterModalWindow(new Gtk.Window("Main"));
                ThreadManager.RegisterTool(new InlineThreadTool());
            }
        }

        /// <summary>
        /// The tests' thread stands for the UI thread: what the program invokes on it runs inline.
        /// </summary>
        private class InlineThreadTool : ThreadManager.IThreadTool
        {
            public bool IsMain => true;

            public void DoInvokeOnMainThread(System.Action action) => action();

            public void DoBeginInvokeOnMainThread(System.Action action) => action();
        }

        private static Connection Rdp(string name, string host)
        {
            var connection = new Connection { Name = name, Group = "Servers", ConnectionType = ConnectionType.RDPConfigured };
            connection.Host = host;
            connection.ID = Guid.NewGuid();
            return connection;
        }

        [Fact]
        public void RdmExportWithMasterKeyImportsBackAndRefusesAWrongKey()
        {
            Start();
            var file = Path.Combine(home, "two.rdm");
            var connections = new[] { Rdp("one", "127.0.0.1"), Rdp("two", "localhost") };

            ImportExportManager.ExportToRDMFile(file, connections, true, false, false, "secret".ToSecureString());

            var content = File.ReadAllText(file);
            Assert.DoesNotContain("127.0.0.1", content);
            var back = ImportExportManager.ReadConnectionsFromRDMFile(file, "secret");
            Assert.Equal(new[] { "one", "two" }, back.Select(c => c.Name).OrderBy(n => n));
            Assert.Equal("localhost", back.Single(c => c.Name == "two").Host);
            Assert.NotEqual(SaveResult.Success, ImportExportHelper.Unprotect(content, "wrong").Result);
        }

        [Fact]
        public void RdpExportImportsBackIntoAnEntry()
        {
            Start();
            var file = Path.Combine(home, "one.rdp");
            ImportExportManager.ExportToRDPFile(Rdp("one", "127.0.0.1"), file, OpenConnectionMode.External);

            var imported = new Connection { ConnectionType = ConnectionType.RDPConfigured };
            Assert.True(ImportExportManager.ImportFromRDPFile(imported, file));
            Assert.Equal("127.0.0.1", imported.Host);
        }

        private static object UpdateManagerValue(string name)
        {
            var type = typeof(ImportExportManager).Assembly.GetType("Daldevel.RemoteDesktopManager.Managers.UpdateManager");
            return type.GetProperty(name, BindingFlags.Static | BindingFlags.Public).GetValue(null);
        }

        [Fact]
        public void UpdateCheckReadsTheFeedTheOptionsNameAndReportsAFailure()
        {
            Start();
            var listener = new HttpListener();
            var port = new Random().Next(20000, 30000);
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var served = new Thread(() =>
            {
                var context = listener.GetContext();
                var line = string.Format(ApplicationManager.Descriptor.UpdateProgramVersion, "Web") + "0.0.0.0\r\n";
                var bytes = Encoding.UTF8.GetBytes(line);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            });
            served.Start();

            OptionManager.Options.UpdateRepositoryUri = $"http://127.0.0.1:{port}/products.htm";
            new UpdateService().CheckForUpdate();
            served.Join();
            listener.Stop();
            Assert.Null(UpdateManagerValue("CheckError"));
            Assert.Null(UpdateManagerValue("NewVersion"));

            new UpdateService().CheckForUpdate();
            Assert.NotNull(UpdateManagerValue("CheckError"));
            Assert.Null(UpdateManagerValue("NewVersion"));
        }
    }
}
