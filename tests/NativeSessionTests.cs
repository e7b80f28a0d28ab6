using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Client.Windows;
using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services.Managers;
using Daldevel.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Part 006's sessions against the local servers that .ci/run starts on one X display filled
    /// with one colour (TEST_VNC_COLOR): x11vnc (TEST_VNC_PORT, TEST_VNC_PASSWORD) and FreeRDP's
    /// shadow server with NLA (TEST_RDP_PORT, TEST_RDP_USER, TEST_RDP_PASSWORD).
    /// </summary>
    [Collection("Gtk")]
    public class NativeSessionTests
    {
        private static VNCConfiguration VncConfiguration(string password) => new VNCConfiguration
        {
            Host = "127.0.0.1",
            Port = int.Parse(Environment.GetEnvironmentVariable("TEST_VNC_PORT") ?? "5970"),
            Password = StringUtils.ToSecureString(password),
            AuthenticationType = 2,
            Encoding = Daldevel.NativeSessions.Encoding.Tight,
            Quality = 9
        };

        private static int Color => Convert.ToInt32(Environment.GetEnvironmentVariable("TEST_VNC_COLOR") ?? "ff0000", 16);

        private static RDPSession RdpSession(string password) => new RDPSession
        {
            Width = 640,
            Height = 480,
            Configuration = new RDPConfiguration
            {
                Host = "127.0.0.1",
                Port = int.Parse(Environment.GetEnvironmentVariable("TEST_RDP_PORT") ?? "3390"),
                Username = Environment.GetEnvironmentVariable("TEST_RDP_USER") ?? "rdpuser",
                Password = password,
                ScreenColor = 32,
                UseNLA = true,
                UseTLS = true,
                AuthentificationLevel = AuthentificationLevel.AlwaysConnect
            }
        };

        /// <summary>
        /// Sets drawn once the point a quarter of the desktop's width and height in, away from the
        /// pointer in the middle, has been drawn.
        /// </summary>
        private static RegionUpdated SetWhenQuarterPointDrawn(ManualResetEventSlim drawn, Func<int> width, Func<int> height) => (x, y, w, h) =>
        {
            if (x <= width() / 4 && width() / 4 < x + w && y <= height() / 4 && height() / 4 < y + h)
            {
                drawn.Set();
            }
        };

        private static int QuarterPointColor(IMemoryBuffer buffer, int width, int height) =>
            Marshal.ReadInt32(buffer.Handle, (height / 4 * width + width / 4) * 4) & 0xffffff;

        [Fact]
        public void RdpSessionDrawsTheServersDesktopIntoItsBuffer()
        {
            var session = RdpSession(Environment.GetEnvironmentVariable("TEST_RDP_PASSWORD") ?? "rdp-pass");
            var drawn = new ManualResetEventSlim();
            var closed = new ManualResetEventSlim();
            session.OnRegionUpdated = SetWhenQuarterPointDrawn(drawn, () => session.Width, () => session.Height);
            session.OnDisconnectionCompleted = () => closed.Set();

            Assert.True(session.Connect().Succesful);
            session.StartUpdateProcess();
            Assert.True(drawn.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal(Color, QuarterPointColor(session.MemoryBuffer, session.Width, session.Height));

            session.Disconnect();
            Assert.True(closed.Wait(TimeSpan.FromSeconds(10)));
        }

        /// <summary>
        /// The shadow server keeps its own 640x480 whatever size the session asks: the buffer is
        /// made for the server's size and the bottom right corner is drawn too.
        /// </summary>
        [Fact]
        public void RdpSessionAskingAnotherSizeDrawsTheServersWholeDesktop()
        {
            var session = RdpSession(Environment.GetEnvironmentVariable("TEST_RDP_PASSWORD") ?? "rdp-pass");
            session.Width = 600;
            session.Height = 400;
            var drawn = new ManualResetEventSlim();
            session.OnRegionUpdated = (x, y, w, h) => { if (x + w >= 640 && y + h >= 480) drawn.Set(); };

            Assert.True(session.Connect().Succesful);
            session.StartUpdateProcess();
            Assert.True(drawn.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal((640, 480), (session.Width, session.Height));
            Assert.Equal(Color, Marshal.ReadInt32(session.MemoryBuffer.Handle, (480 * 640 - 1) * 4) & 0xffffff);
            session.Disconnect();
        }

        [Fact]
        public void SandboxedRdpSessionDrawsTheServersDesktopIntoItsSharedBuffer()
        {
            // As RDPControl sets up a framed session: the child program serves the session over RPC.
            var configuration = RdpSession(Environment.GetEnvironmentVariable("TEST_RDP_PASSWORD") ?? "rdp-pass").Configuration;
            var session = new SandboxedRDPSession { Configuration = configuration, Height = 480, Width = 640 };
            var drawn = new ManualResetEventSlim();
            session.OnRegionUpdated = SetWhenQuarterPointDrawn(drawn, () => 640, () => 480);
            try
            {
                Assert.True(session.Connect().Succesful);
                session.StartUpdateProcess();
                Assert.True(drawn.Wait(TimeSpan.FromSeconds(20)));
                Assert.Equal(Color, QuarterPointColor(session.MemoryBuffer, 640, 480));
            }
            finally
            {
                session.Disconnect();
            }
        }

        /// <summary>
        /// Whether a child program of this process runs (its parent's ID is field 4 of its stat).
        /// </summary>
        private static bool ChildProgramRuns() => Directory.GetDirectories("/proc").Any(d =>
        {
            try
            {
                return File.ReadAllText(d + "/cmdline").Contains("FreeRDPSandboxed") && File.ReadAllText(d + "/stat").Split(' ')[3] == System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            }
            catch (IOException)
            {
                return false;
            }
        });

        /// <summary>
        /// An RDP entry set to run sandboxed, at a fixed screen size, opens through the program's
        /// own open connected in the child program (after the retry with NLA turned on, which the
        /// server needs), and the child ends when the session closes.
        /// </summary>
        [Fact]
        public void RdpEntrySetToSandboxedConnectsInTheChildProgram()
        {
            var configuration = RdpSession(Environment.GetEnvironmentVariable("TEST_RDP_PASSWORD") ?? "rdp-pass").Configuration;
            var entry = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "rdp", OpenEmbedded = true, ApplicationIntegrationMode = ApplicationIntegrationMode.Disabled, ScreenSize = ScreenSize.S_1024x768 };
            entry.Url = configuration.Host + ":" + configuration.Port;
            entry.RDP.UserName = configuration.Username;
            entry.RDP.Password = configuration.Password;

            for (var i = 0; i < 100 && ChildProgramRuns(); i++)
            {
                Thread.Sleep(100);
            }

            var result = TestProgram.Invoke(() => ConnectionManager.OpenConnection(entry, OpenConnectionMode.Default));
            var view = TestProgram.Invoke(() => (Client.Views.Embedded.EmbeddedRDPView)((Client.Interfaces.IFormConnectionContainer)((Daldevel.RemoteDesktopManager.Business.Connectors.Results.EmbeddedConnectionResult)result).EmbeddedContainer).EmbeddedView);
            for (var i = 0; i < 200 && !TestProgram.Invoke(() => view.Connected); i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(TestProgram.Invoke(() => view.Connected));
            Assert.True(ChildProgramRuns());
            TestProgram.Invoke(result.Close);
            for (var i = 0; i < 100 && ChildProgramRuns(); i++)
            {
                Thread.Sleep(100);
            }

            Assert.False(ChildProgramRuns());
        }

        /// <summary>
        /// An embedded RDP entry at a size that names no resolution (FullScreen) opens connected.
        /// </summary>
        [Fact]
        public void RdpEntryAtFullScreenConnects()
        {
            var configuration = RdpSession(Environment.GetEnvironmentVariable("TEST_RDP_PASSWORD") ?? "rdp-pass").Configuration;
            var entry = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "rdp", OpenEmbedded = true, ScreenSize = ScreenSize.FullScreen };
            entry.Url = configuration.Host + ":" + configuration.Port;
            entry.RDP.UserName = configuration.Username;
            entry.RDP.Password = configuration.Password;

            var result = TestProgram.Invoke(() => ConnectionManager.OpenConnection(entry, OpenConnectionMode.Default));
            var view = TestProgram.Invoke(() => (Client.Views.Embedded.EmbeddedRDPView)((Client.Interfaces.IFormConnectionContainer)((Daldevel.RemoteDesktopManager.Business.Connectors.Results.EmbeddedConnectionResult)result).EmbeddedContainer).EmbeddedView);
            for (var i = 0; i < 200 && !TestProgram.Invoke(() => view.Connected); i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(TestProgram.Invoke(() => view.Connected));
            TestProgram.Invoke(result.Close);
        }

        [Fact]
        public void SharedBufferWrittenByItsCreatorIsReadUnderItsName()
        {
            var name = Guid.NewGuid().ToString("N");
            var created = SharedMemoryBuffer.NewInstanceCreate(name, 16);
            var read = SharedMemoryBuffer.NewInstanceRead(name, 16);
            Marshal.WriteInt32(created.Handle, 4, 0x00ff00);

            Assert.Equal(0x00ff00, Marshal.ReadInt32(read.Handle, 4));
            read.Dispose();
            created.Dispose();
        }

        [Fact]
        public void RdpSessionWithAWrongPasswordReportsItsError()
        {
            var result = RdpSession("wrong").Connect();

            Assert.False(result.Succesful);
            Assert.NotEqual(int.MaxValue, result.ErrorCode);
        }

        [Fact]
        public void VncSessionDrawsTheServersDesktopIntoItsBuffer()
        {
            var session = new VNCSession { Configuration = VncConfiguration(Environment.GetEnvironmentVariable("TEST_VNC_PASSWORD") ?? "vnc-pass") };
            var drawn = new ManualResetEventSlim();
            session.RegionUpdated = SetWhenQuarterPointDrawn(drawn, () => session.Width, () => session.Height);

            Assert.Equal(0, session.Connect());
            session.StartUpdateProcess();
            try
            {
                Assert.True(drawn.Wait(TimeSpan.FromSeconds(20)));
                Assert.True(session.Width > 0 && session.Height > 0);
                int color;
                lock (session.MemoryBuffer.Lock)
                {
                    color = QuarterPointColor(session.MemoryBuffer, session.Width, session.Height);
                }
                Assert.Equal(Color, color);
            }
            finally
            {
                session.Disconnect();
            }
        }

        [Fact]
        public void VncSessionWithAWrongPasswordDoesNotConnect()
        {
            var session = new VNCSession { Configuration = VncConfiguration("wrong") };

            Assert.Equal(-1, session.Connect());
        }

        [Fact]
        public void ArdSessionConnectsWithThePlainVncPasswordThatTheServerOffers()
        {
            var configuration = VncConfiguration(Environment.GetEnvironmentVariable("TEST_VNC_PASSWORD") ?? "vnc-pass");
            configuration.IsAppleRemoteDesktop = true;
            var session = new VNCSession { Configuration = configuration };

            Assert.Equal(0, session.Connect());
            session.StartUpdateProcess();
            Assert.True(session.Width > 0 && session.Height > 0);
            session.Disconnect();
        }

        /// <summary>
        /// An ARD entry as its page saves it (the port in VNC.Port, a password and no user name)
        /// connects to that port with that password; a credentials prompt would be cancelled.
        /// </summary>
        [Fact]
        public void ArdEntryConnectsToThePortAndWithThePasswordThatItsPageSaves() => TestProgram.Invoke(() =>
        {
            var entry = ConnectionManager.CreateConnectionInstance(ConnectionType.AppleRemoteDesktop);
            entry.VNC.Host = "127.0.0.1";
            entry.VNC.Port = int.Parse(Environment.GetEnvironmentVariable("TEST_VNC_PORT") ?? "5970");
            entry.VNC.MsPassword = Environment.GetEnvironmentVariable("TEST_VNC_PASSWORD") ?? "vnc-pass";
            GLib.Timeout.Add(2000, () =>
            {
                Gtk.Window.ListToplevels().OfType<VNCCredentialsPromptWindow>().ToList().ForEach(w => w.OnCancel(null, EventArgs.Empty));
                return false;
            });

            var control = new Client.Views.Controls.Sessions.ARDControl();
            Assert.True(control.Setup(entry));
            Assert.Equal(0, control.Connect());
            control.Disconnect();
        });

        /// <summary>
        /// Quick connect to a VNC host with an empty password asks for the credentials (cancelled
        /// here) instead of failing in its handler.
        /// </summary>
        [Fact]
        public void VncQuickConnectWithAnEmptyPasswordAsksForCredentials()
        {
            Gtk.Application.Invoke(delegate
            {
                QuickConnectManager.QuickConnect(new QuickConnectParameter { HostName = "127.0.0.1", QuickConnectType = "VNC", ConnectionMode = OpenConnectionMode.Tab });
            });
            VNCCredentialsPromptWindow prompt = null;
            for (var i = 0; i < 100 && prompt == null; i++)
            {
                Thread.Sleep(100);
                prompt = TestProgram.Invoke(() => Gtk.Window.ListToplevels().OfType<VNCCredentialsPromptWindow>().FirstOrDefault(w => w.Visible));
            }

            Assert.NotNull(prompt);
            TestProgram.Invoke(() => prompt.OnCancel(null, EventArgs.Empty));
        }
    }
}
