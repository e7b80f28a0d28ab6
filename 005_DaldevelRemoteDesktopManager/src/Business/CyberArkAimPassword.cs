using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A password that CyberArk AIM answers, with its account data.
    /// </summary>
    public class CyberArkAimPassword
    {
        public string Password { get; set; }

        public string Username { get; set; }
    }
}
