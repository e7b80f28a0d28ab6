using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The API key and user that sign in to the BeyondTrust Password Safe console.
    /// </summary>
    public class BeyondTrustPasswordSafeConsoleAPICredential
    {
        public string ApplicationAPIKey { get; set; }

        public string Domain { get; set; }

        public string Host { get; set; }

        public string Password { get; set; }

        public string Username { get; set; }
    }
}
