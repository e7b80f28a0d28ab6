/*
 * Wraps a vault PasswordRecord and exposes its login, password, title and UID as read-only
 * strings, plus a settable folder node. Each getter returns an empty string when no record was
 * given, so an object built with null can still be displayed.
 */
using KeeperSecurity.Vault;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class KeeperRecord
    {
        private readonly PasswordRecord passwordRecord;
        
        public KeeperRecord(PasswordRecord passwordRecord)
        {
            this.passwordRecord = passwordRecord;
        }

        public FolderNode Folder { get; set; }

        public string Login
        {
            get
            {
                if (passwordRecord == null)
                    return string.Empty;
                // Reads through to the wrapped record on every access, so later changes to that
                // record show up here.
                return passwordRecord.Login;
            }
        }

        public string Password
        {
            get
            {
                if (passwordRecord == null)
                    return string.Empty;
                return passwordRecord.Password;
            }
        }

        public string Title
        {
            get
            {
                if (passwordRecord == null)
                    return string.Empty;
                return passwordRecord.Title;
            }
        }

        public string Uid
        {
            get
            {
                if (passwordRecord == null)
                    return string.Empty;
                return passwordRecord.Uid;
            }
        }
    }
}
