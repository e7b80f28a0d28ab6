namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The window shown while waiting for the SSH agent to answer.
    /// </summary>
    public interface IWaitingForAgent
    {
    }
}
