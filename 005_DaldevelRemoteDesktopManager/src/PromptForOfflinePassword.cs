namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The prompt for offline password values: True, False, Yes, Never, ....
    /// </summary>
    public enum PromptForOfflinePassword
    {
        True,
        False,
        Yes,
        Never,
        ChallengeUser,
        Always
    }
}
