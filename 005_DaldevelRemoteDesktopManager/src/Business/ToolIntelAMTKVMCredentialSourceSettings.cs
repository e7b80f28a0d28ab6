using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of tool intelamtkvm credential source settings entries, kept on the entry.
    /// </summary>
    public class ToolIntelAMTKVMCredentialSourceSettings
    {
    }
}
