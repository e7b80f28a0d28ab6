namespace Daldevel.RemoteDesktopManager.Business
{
    public enum AddEntryMode
    {
        PromptWhenNecessary,
        Default,
        AddButton,
        DisableAll
    }
}
