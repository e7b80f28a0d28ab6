using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A pending browser-extension request, kept by its ID until it is taken.
    /// </summary>
    public class HttpBrowserLinkerInfo
    {
        public Guid Id { get; set; }
    }
}
