using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What a lookup of a crypto currency address answers.
    /// </summary>
    public class BlockchainLookupResult
    {
        public string Balance { get; set; }

        public string Transactions { get; set; }

        public string USDMultiplier { get; set; }
    }
}
