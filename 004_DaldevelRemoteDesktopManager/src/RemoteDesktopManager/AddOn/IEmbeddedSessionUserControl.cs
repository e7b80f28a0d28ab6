namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// The view a session add-on shows when its session opens embedded.
    /// </summary>
    public interface IEmbeddedSessionUserControl
    {
    }
}
