namespace Daldevel.RemoteDesktopManager.Business
{
    public enum TerminalSyntaxHighlightingColorValue
    {
        Black,
        White
    }
}
