using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The outcome of a sign-in to a Daldevel server: the session, the user, the server and what
    /// the user must still do (second factor, password change).
    /// </summary>
    public class RDMSLoginInfo
    {
        public RDMSLoginInfo()
        {
        }

        public RDMSLoginInfo(ServerLoginResult result)
        {
            Result = result;
        }

        public RDMSLoginInfo(string sessionKey, UserEntity user, WebServerInfo serverInfo, int databaseVersion)
        {
            SessionKey = sessionKey;
            User = user;
            ServerInfo = serverInfo;
            DatabaseVersion = databaseVersion;
        }

        public int DatabaseVersion { get; set; }

        public string DebugInfo { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Set when the server requires a new password; the change is made under this ID.
        /// </summary>
        public Guid NeedToChangePasswordID { get; set; }

        public List<string> ProfilerLogs { get; set; }

        public ServerLoginResult Result { get; set; }

        /// <summary>
        /// End of the server's license subscription, when the server reports one (null: unknown).
        /// </summary>
        public DateTime? ServerExpiration { get; set; }

        public WebServerInfo ServerInfo { get; set; }

        public string ServerVersion { get; set; }

        public string SessionKey { get; set; }

        public TwoFactorEntity TwoFactorEntity { get; set; }

        public UserEntity User { get; set; }

        public UserLicenceTypeMode UserLicenseType { get; set; }
    }
}
