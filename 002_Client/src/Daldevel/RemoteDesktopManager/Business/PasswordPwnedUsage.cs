namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PasswordPwnedUsage
    {
        NotOverrided,
        None,
        InheritFromParentOnly,
        Prevent,
        LocalStore,
        BlockFormSubmission,
        Warning,
        AskToUser,
        Enabled
    }
}
