namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A license serial assigned to a user.
    /// </summary>
    public class UserSerial
    {
        public string Serial { get; set; }
    }
}
