namespace Daldevel.RemoteDesktopManager.Business
{
    public enum MacroScriptToolCategory
    {
        Macro,
        Session,
        System
    }
}
