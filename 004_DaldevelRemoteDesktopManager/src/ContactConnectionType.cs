namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The kind of a contact entry.
    /// </summary>
    public enum ContactConnectionType
    {
        Default = 0,
        Company = 1,
        Customer = 2,
        Employee = 3,
        Familly = 4,
        Supplier = 5,
        Support = 6,
        Unknow = 7
    }
}
