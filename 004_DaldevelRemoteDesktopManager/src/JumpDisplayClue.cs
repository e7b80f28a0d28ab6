namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a jump session is marked.
    /// </summary>
    public enum JumpDisplayClue
    {
        None
    }
}
