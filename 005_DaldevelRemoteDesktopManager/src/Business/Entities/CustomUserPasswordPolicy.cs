namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The password rules a server sets for the users it keeps itself (custom users), as it sends
    /// them; the change-password window is given it.
    /// </summary>
    public class CustomUserPasswordPolicy
    {
    }
}
