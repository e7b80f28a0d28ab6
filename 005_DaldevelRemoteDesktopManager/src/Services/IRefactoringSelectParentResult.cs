/*
 * Settable result of choosing a new parent Connection, with a canceled flag and flags for using
 * the inherited VPN and the parent credentials.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRefactoringSelectParentResult
    {
        bool Canceled { get; set; }

        Connection NewParent { get; set; }

        bool UseInheritedVPN { get; set; }

        bool UseParentCredentials { get; set; }
    }
}
