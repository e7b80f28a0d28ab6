/*
 * Base password-history source whose defaults describe a store that is not remote, can be cleared,
 * and keeps password and entry histories apart; clearing does nothing and both lookups return
 * empty arrays.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class PasswordHistorySubDataSource : SubDataSource
    {
        public virtual bool AllowClearHistory => true;
        public virtual bool ArePasswordAndEntryHistoriesLinked => false;
        public virtual bool IsRemote => false;

        public virtual void ClearPasswordHistory(Connection connection)
        {

        }

        public virtual PasswordHistory[] GetForPasswordList(Connection connection, string passwordListItemId)
        {
            return new PasswordHistory[0];
        }

        public virtual PasswordHistory[] Get(Connection connection)
        {
            return new PasswordHistory[0];
        }
    }
}
