namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The connection export type values: Multiple.
    /// </summary>
    public enum ConnectionExportType
    {
        Multiple
    }
}
