using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of data entry cryptocurrency storage settings entries, kept on the entry.
    /// </summary>
    public class DataEntryCryptocurrencyStorageSettings
    {
        public string PrivateKey { get; set; }

        public string PublicAddress { get; set; }
    }
}
