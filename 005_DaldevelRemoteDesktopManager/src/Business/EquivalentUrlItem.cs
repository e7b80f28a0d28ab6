using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Another address that counts as the same site when a web entry is matched.
    /// </summary>
    public class EquivalentUrlItem
    {
        public BrowserExtensionLinkerCompareType CompareType { get; set; }

        public string Url { get; set; }
    }
}
