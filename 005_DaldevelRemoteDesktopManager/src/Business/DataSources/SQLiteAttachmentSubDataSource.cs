/*
 * Declares that the SQLite attachment sub-data source is supported and supports private
 * attachments. All other attachment behaviour is inherited from DatabaseAttachmentSubDataSource.
 * SQLiteConnectionDataSource hands out an instance of it through CreateAttachmentSubDataSource.
 */
using System.Data.SqlClient;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using System.Data.Common;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using System.Net.Http;
using System.Net.Http.Headers;
using Daldevel.Utils;
using Mono.Data.Sqlite;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class SQLiteAttachmentSubDataSource : DatabaseAttachmentSubDataSource
    {
        public override bool IsPrivateAttachmentSupported => true;
        public override bool IsSupported => true;
    }
}
