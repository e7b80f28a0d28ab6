namespace Daldevel.RemoteDesktopManager
{
    public enum ConnectionEditMode
    {
        FullEdit,
        UseTemplateEditor,
        View,
        Full,
        Basic,
        Normal,
        NewConnection,
        Edit,
        Clone,
        Create,
        NEW,
        AuthenticationCredentialEntry,
        None,
        Wizard
    }
}
