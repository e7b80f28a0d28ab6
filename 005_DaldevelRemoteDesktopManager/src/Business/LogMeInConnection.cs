using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of log me in entries, kept on the entry.
    /// </summary>
    public class LogMeInConnection : WebConnection
    {
        public string RssImportName { get; set; }

        public string Url { get; set; }

        public WebBrowserApplication WebBrowserApplication { get; set; }
    }
}
