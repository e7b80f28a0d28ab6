using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Connections
{
    /// <summary>
    /// A handbook page without its text, for lists.
    /// </summary>
    public class ConnectionHandbookPageSummary
    {
    }
}
