namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Exchanged as it is with the server, which fills it.
    /// </summary>
    public class LoginAttemptFilterEntity
    {
    }
}
