namespace Daldevel.RemoteDesktopManager.Business
{
    public enum MacroScriptToolVisibility
    {
        None,
        Default,
        Selectable,
        Right,
        Hidden,
        Visible,
        All,
        Windows,
        Mac,
        Linux,
        Mac_Linux
    }
}
