namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the vendor of an asset is given: typed in, or an existing contact entry.
    /// </summary>
    public enum VendorMode
    {
        Manual,
        ExistingContact
    }
}
