using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of root entries, kept on the entry.
    /// </summary>
    public class RootConnection
    {
        public bool AllowClearPasswordHistory { get; set; }

        public bool AllowDataEntryMultiSelect { get; set; }

        public bool AllowInformationNote { get; set; }

        public bool AllowRTF { get; set; }

        public int DataVersion { get; set; }

        public string Domain { get; set; }

        public string HandbookStyleSheets { get; set; }

        public string Password { get; set; }

        public string TreeViewCustomField1ColumnLabel { get; set; }

        public string TreeViewCustomField2ColumnLabel { get; set; }

        public string TreeViewCustomField3ColumnLabel { get; set; }

        public string UserName { get; set; }
    }
}
