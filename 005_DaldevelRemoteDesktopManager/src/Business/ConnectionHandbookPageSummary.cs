using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A handbook page without its text, for lists.
    /// </summary>
    public class ConnectionHandbookPageSummary
    {
    }
}
