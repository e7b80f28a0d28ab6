namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A Password Manager Pro authentication token, kept in the user settings per user name and
    /// workstation.
    /// </summary>
    public class PMProToken
    {
        public string Token { get; set; }

        public string UserName { get; set; }

        public string Workstation { get; set; }
    }
}
