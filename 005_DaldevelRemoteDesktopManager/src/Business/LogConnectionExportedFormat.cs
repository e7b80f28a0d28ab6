namespace Daldevel.RemoteDesktopManager.Business
{
    public enum LogConnectionExportedFormat
    {
        Csv,
        Html,
        Xml,
        Rdm
    }
}
