namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Sub mode of a PuTTY entry: DaldevelSsh opens it in the built-in SSH terminal.
    /// </summary>
    public enum PuttyType
    {
        DaldevelSsh
    }
}
