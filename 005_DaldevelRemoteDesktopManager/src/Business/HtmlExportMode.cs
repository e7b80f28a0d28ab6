namespace Daldevel.RemoteDesktopManager.Business
{
    public enum HtmlExportMode
    {
        Legacy,
        AdHoc,
        Docks,
        Enterprise,
        Overview
    }
}
