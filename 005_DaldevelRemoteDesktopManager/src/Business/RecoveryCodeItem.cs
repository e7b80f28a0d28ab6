using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A two-factor recovery code kept on a data entry.
    /// </summary>
    public class RecoveryCodeItem
    {
        public string Code { get; set; }

        public string Id { get; set; }

        public bool IsValid { get; set; }
    }
}
