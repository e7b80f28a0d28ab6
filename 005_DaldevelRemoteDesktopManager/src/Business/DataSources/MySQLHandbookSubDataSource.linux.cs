/*
 * Adds no members, so all of its behavior comes from DatabaseHandbookSubDataSource.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
	public class MySQLHandbookSubDataSource : DatabaseHandbookSubDataSource
	{
	}
}
