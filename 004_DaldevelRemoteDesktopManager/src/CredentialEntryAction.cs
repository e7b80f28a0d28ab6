namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What double-clicking a credential entry does.
    /// </summary>
    public enum CredentialEntryAction
    {
        Default,
        Open,
        OpenConnection,
        OpenConnectionConsole,
        OpenConnectionPassword,
        OpenConnectionSSHTunnel,
        OpenConnectionUserName
    }
}
