namespace Daldevel.RemoteDesktopManager.Business
{
    public enum ExecuteMacroScriptMode
    {
        Normal
    }
}
