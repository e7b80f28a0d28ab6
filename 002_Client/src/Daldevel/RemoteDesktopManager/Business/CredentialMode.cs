namespace Daldevel.RemoteDesktopManager.Business
{
    public enum CredentialMode
    {
        Host,
        Custom,
        Manual,
        Link,
        Inherit,
        Dynamic,
        PrivateKey,
        Vault,
        NoCredential,
        DataSource
    }
}
