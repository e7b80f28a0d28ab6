namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A past version of a user record, as the server returns it.
    /// </summary>
    public class UserInfoHistoryEntity
    {
    }
}
