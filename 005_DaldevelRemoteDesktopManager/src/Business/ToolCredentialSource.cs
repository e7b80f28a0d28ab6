namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The tool credential source values: ConnectionLogin, CredentialFromConnection, CredentialFromPersonalConnection, DynamicCredential, ....
    /// </summary>
    public enum ToolCredentialSource
    {
        ConnectionLogin,
        CredentialFromConnection,
        CredentialFromPersonalConnection,
        DynamicCredential,
        HostCredential,
        Inherit,
        None,
        PrivateKey,
        SameAsMainTab,
        Undefined,
        Vault,
        YourDefaultPersonalCredential
    }
}
