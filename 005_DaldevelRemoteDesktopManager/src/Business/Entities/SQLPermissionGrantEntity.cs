namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// One permission granted or denied to a database user, with the statements that give and take
    /// it back.
    /// </summary>
    public class SQLPermissionGrantEntity
    {
        public string DatabaseObject { get; set; }

        public string Permission { get; set; }

        public string ReverseStatement { get; set; }

        public string State { get; set; }

        public string Statement { get; set; }

        public string Username { get; set; }
    }
}
