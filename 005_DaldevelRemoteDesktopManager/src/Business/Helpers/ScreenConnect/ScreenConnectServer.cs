/*
 * Mutable holder for a ScreenConnect server's connection details, read by ScreenConnectSession
 * when it parses session JSON.
 */
namespace Daldevel.RemoteDesktopManager.Business.Helpers.ScreenConnect
{
    using System;

    public class ScreenConnectServer
    {
        public ScreenConnectServer()
        {
            // Below 4, ScreenConnectSession reads the session name from the "t" key instead of
            // "i".
            this.ServerVersion = 2;
        }

        public string Host { get; set; }

        public string Key { get; set; }

        public string Port { get; set; }

        public string ServerName { get; set; }

        public int ServerVersion { get; set; }

        public Uri Uri { get; set; }
    }
}
