namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Parameters for the keepass database when opening an external keepass connection
    /// </summary>
    public class KeePassSettings
    {

        /// <summary>
        /// A new instance has null strings, a null FilteredAccountList, false flags and the zero
        /// value of KeePassMode.
        /// </summary>
        public KeePassSettings()
        {
        }

        public bool AllowCustomCredentials { get; set; }

        /// <summary>
        /// UUID of the keepassfile
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// Query filter for entry in the database
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Result of a query to list account title from database
        /// </summary>
        public KeePassAccount[] FilteredAccountList { get; set; }
        public string Keyfile { get; set; }

        public KeePassMode Mode { get; set; }

        public bool OpenFromUrl { get; set; }
        public string Password { get; set; }
        public string ServerPassword { get; set; }
        public string ServerUsername { get; set; }
    }
}
