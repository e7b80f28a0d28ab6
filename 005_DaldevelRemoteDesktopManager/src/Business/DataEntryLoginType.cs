namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How a data entry template signs in: with a user name and password, or with the account of another entry.
    /// </summary>
    public enum DataEntryLoginType
    {
        UserNamePassword,
        CredentialEntry
    }
}
