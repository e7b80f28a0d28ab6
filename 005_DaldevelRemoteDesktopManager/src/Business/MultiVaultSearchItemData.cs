using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One criterion of a search across vaults: what is searched, how text is matched and the
    /// date range for date criteria.
    /// </summary>
    public class MultiVaultSearchItemData
    {
        public DateTime BeginDate { get; set; }

        public DateTime EndDate { get; set; }

        public SearchItemText ExpressionOption { get; set; } = SearchItemText.Contains;

        public SearchItemType SearchItemType { get; set; }

        public string Value { get; set; }
    }
}
