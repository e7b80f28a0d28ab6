namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// The editor of a session add-on's settings.
    /// </summary>
    public interface ISessionEditorUserControl
    {
    }
}
