using System;
using System.Runtime.InteropServices;
using System.Threading;
using Daldevel.NativeSessions;
using Daldevel.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Part 006's sessions against the local servers that .ci/run starts: x11vnc on its own X
    /// display, filled with one colour (TEST_VNC_PORT, TEST_VNC_PASSWORD, TEST_VNC_COLOR).
    /// </summary>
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

        [Fact]
        public void VncSessionDrawsTheServersDesktopIntoItsBuffer()
        {
            var session = new VNCSession { Configuration = VncConfiguration(Environment.GetEnvironmentVariable("TEST_VNC_PASSWORD") ?? "vnc-pass") };
            var drawn = new ManualResetEventSlim();
            // Set once a point away from the pointer in the middle has been drawn.
            session.RegionUpdated = (x, y, width, height) =>
            {
                if (x <= session.Width / 4 && session.Width / 4 < x + width && y <= session.Height / 4 && session.Height / 4 < y + height)
                {
                    drawn.Set();
                }
            };

            Assert.Equal(0, session.Connect());
            session.StartUpdateProcess();
            try
            {
                Assert.True(drawn.Wait(TimeSpan.FromSeconds(20)));
                Assert.True(session.Width > 0 && session.Height > 0);
                int pixel;
                lock (session.MemoryBuffer.Lock)
                {
                    pixel = Marshal.ReadInt32(session.MemoryBuffer.Handle, (session.Height / 4 * session.Width + session.Width / 4) * 4);
                }
                Assert.Equal(Convert.ToInt32(Environment.GetEnvironmentVariable("TEST_VNC_COLOR") ?? "ff0000", 16), pixel & 0xffffff);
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
    }
}
