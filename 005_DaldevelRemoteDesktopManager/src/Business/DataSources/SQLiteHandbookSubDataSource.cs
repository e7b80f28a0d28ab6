/*
 * Marks handbooks as unsupported but external handbooks as supported, through two fixed flags. The
 * constructor adds nothing.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class SQLiteHandbookSubDataSource : DatabaseHandbookSubDataSource
    {
        public override bool IsSupported { get; } = false;
        public override bool IsExternalSupported { get; } = true;

        public SQLiteHandbookSubDataSource()
        {

        }
    }
}
