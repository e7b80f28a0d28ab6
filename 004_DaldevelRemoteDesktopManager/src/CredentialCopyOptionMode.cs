namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What is copied from a credential.
    /// </summary>
    public enum CredentialCopyOptionMode
    {
        None,
        Password,
        UserNameOnly
    }
}
