namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// What the entry editor reports back once it is closed.
    /// </summary>
    public interface IConnectionEditorResult
    {
        bool Edited { get; }
    }
}
