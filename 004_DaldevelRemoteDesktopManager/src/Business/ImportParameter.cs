namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of an import of entries from a file or a string.
    /// </summary>
    public class ImportParameter
    {
    }
}
