using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of goto assist entries, kept on the entry.
    /// </summary>
    public class GotoAssistConnection
    {
        public string Email { get; set; }

        public string Password { get; set; }
    }
}
