namespace Daldevel.RemoteDesktopManager
{
    public enum ConnectionEditMode
    {
        FullEdit,
        UseTemplateEditor,
        View,
        Basic,
        Normal,
        NewConnection,
        Edit,
        Clone,
        AuthenticationCredentialEntry,
        None,
        Wizard,
        Full = FullEdit,
        Create = NewConnection,
        NEW = NewConnection
    }
}
