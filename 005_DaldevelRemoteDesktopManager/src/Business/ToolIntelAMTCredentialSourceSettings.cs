using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of tool intelamt credential source settings entries, kept on the entry.
    /// </summary>
    public class ToolIntelAMTCredentialSourceSettings
    {
    }
}
