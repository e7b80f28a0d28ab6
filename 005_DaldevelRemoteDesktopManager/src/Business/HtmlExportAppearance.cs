namespace Daldevel.RemoteDesktopManager.Business
{
    public enum HtmlExportAppearance
    {
        Black,
        Dark,
        White,
        Cross,
        Adwaita
    }
}
