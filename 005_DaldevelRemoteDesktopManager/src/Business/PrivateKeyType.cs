namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Where an entry's private key comes from. The first six are the sources the private key
    /// editor offers; the connection types and their editors name some of them in their own words,
    /// given last.
    /// </summary>
    public enum PrivateKeyType
    {
        None,
        File,
        Data,
        Link,
        MyPersonalPrivateKey,
        PrivateVaultRepositoryLink,
        AbstractConnection,
        AbstractConnectionCustomInline,
        CredentialResolver,
        CredentialResolverVault,
        Custom,
        Inherited,
        KeeperExport,
        LinkWithExternalProfile,
        OnePasswordExport,
        PasswordList,
        PreDefinedConnection,
        PreDefinedCredential,
        RDM,
        SecretServerInheritance,
        SharedCredentialEntry,
        SharedKey,
        Ssh2,
        UniversalSettings,

        Content = Data,
        DataInMemory = Data,
        ExistingConnection = Link,
        Filename = File,
        FromData = Data,
        FromFile = File,
        FromID = Link,
        LinkedConnection = Link,
        LinkedPersonalPrivateKey = MyPersonalPrivateKey,
        LinkedPrivateKeyVault = PrivateVaultRepositoryLink,
        MPSPersonalPrivateKey = MyPersonalPrivateKey,
        MyPersonalKeyEntry = MyPersonalPrivateKey,
        MyPersonalSshPrivateKey = MyPersonalPrivateKey,
        NotSet = None,
        PrivateKeyContent = Data,
        PrivateKeyData = Data,
        PrivateKeyFile = File,
        PrivateKeyText = Data,
        PrivateVault = PrivateVaultRepositoryLink
    }
}
