namespace Daldevel.RemoteDesktopManager.Business
{
    public enum HtmlExportMode
    {
        AdHoc,
        Legacy,
        Docks,
        Enterprise,
        Overview
    }
}
