namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The credential category values: Dynamic, KeyOnly, KeyStore, Password, ....
    /// </summary>
    public enum CredentialCategory
    {
        Dynamic,
        KeyOnly,
        KeyStore,
        Password,
        Standalone,
        TypePassword,
        Vault
    }
}
