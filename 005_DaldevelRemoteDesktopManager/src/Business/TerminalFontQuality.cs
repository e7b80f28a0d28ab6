namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TerminalFontQuality
    {
        Draft
    }
}
