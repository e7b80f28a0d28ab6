/*
 * Result of a Password Safe selection: cancel flag, read-only user name and password, and a
 * settable dynamic parameter.
 */
namespace Core
{
    using Daldevel.RemoteDesktopManager.Business;

    public interface ISelectPasswordSafeEntryResult
    {
        bool Canceled { get; }

        string Username { get; }

        string Password { get; }

        CredentialDynamicParameterBrowseResult CredentialDynamicParameter { get; set; }
    }
}
