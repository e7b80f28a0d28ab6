/*
 * Declares that the SQL Server state sub-data source is supported and supports marking closed
 * runnings, on top of the behaviour it inherits from DatabaseStateSubDataSource.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.Data.SqlClient;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class SQLServerStateSubDataSource : DatabaseStateSubDataSource
    {
        public override bool IsSupported => true;
        public override bool IsSupportedMarkAsClosedRunnings => true;
    }
}
