namespace Daldevel.RemoteDesktopManager
{
    public enum ConnectionEditMode
    {
        FullEdit,
        UseTemplateEditor,
        View,
        Basic,
        Normal,
        Edit,
        Clone,
        AuthenticationCredentialEntry,
        None,
        Wizard,
        Full = FullEdit,
        NewConnection = FullEdit,
        Create = NewConnection,
        NEW = NewConnection
    }
}
