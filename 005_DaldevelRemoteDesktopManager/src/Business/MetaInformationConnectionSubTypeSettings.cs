using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of meta information sub type settings entries, kept on the entry.
    /// </summary>
    public class MetaInformationConnectionSubTypeSettings
    {
    }
}
