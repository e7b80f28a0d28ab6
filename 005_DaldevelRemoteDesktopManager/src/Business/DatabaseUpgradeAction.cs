namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A step of a database upgrade, named by its token.
    /// </summary>
    public class DatabaseUpgradeAction
    {
        public string Token { get; set; }
    }
}
