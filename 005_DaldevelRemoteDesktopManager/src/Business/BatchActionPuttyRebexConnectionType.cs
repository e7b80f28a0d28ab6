namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What a terminal entry is converted back to: a PuTTY entry or a Rebex one.
    /// </summary>
    public enum BatchActionPuttyRebexConnectionType
    {
        Putty,
        Rebex
    }
}
