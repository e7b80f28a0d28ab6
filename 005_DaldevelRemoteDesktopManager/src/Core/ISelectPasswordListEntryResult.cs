/*
 * Result of a password list selection: cancel flag and the chosen item.
 */
namespace Core
{
    using Daldevel.RemoteDesktopManager.Business;

    public interface ISelectPasswordListEntryResult
    {
        bool Canceled { get; }

        PasswordListItem Result { get; }
    }
}
