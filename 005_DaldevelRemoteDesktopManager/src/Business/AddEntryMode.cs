namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The add entry mode values: PromptWhenNecessary, Default, AddButton, DisableAll.
    /// </summary>
    public enum AddEntryMode
    {
        PromptWhenNecessary,
        Default,
        AddButton,
        DisableAll
    }
}
