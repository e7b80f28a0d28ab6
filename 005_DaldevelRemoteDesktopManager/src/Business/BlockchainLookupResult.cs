using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What a lookup of a crypto currency address answers.
    /// </summary>
    public class BlockchainLookupResult
    {
        public double Balance { get; set; }

        public List<TransactionResult> Transactions { get; set; }

        public double USDMultiplier { get; set; }

        /// <summary>
        /// A transaction of the address: what it moved (negative when sent) and when.
        /// </summary>
        public class TransactionResult
        {
            public string Address { get; set; }

            public double Amount { get; set; }

            public DateTime Date { get; set; }

            public string Hash { get; set; }
        }
    }
}
