/*
 * Ways terminal text copying can behave, from default to unformatted text.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum TerminalCopyMode
    {
        Default,
        PlainText,
        RightClick,
        UnformattedText
    }
}
