namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The phonebook type list values: ConnectionName, File.
    /// </summary>
    public enum PhonebookTypeList
    {
        ConnectionName,
        File
    }
}
