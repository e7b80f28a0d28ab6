using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The settings a user keeps for an entry locally, in place of the shared ones.
    /// </summary>
    public class BaseConnectionOverride
    {
        public Guid ConnectionID { get; set; }

        public string CredentialConnectionGroup { get; set; }

        public string CredentialConnectionID { get; set; }

        public string CredentialDynamicDescription { get; set; }

        public string CredentialDynamicValue { get; set; }

        public CredentialsConnection Credentials { get; set; }

        public Connection CredentialsConnection { get; set; }

        public string Domain { get; set; }

        public bool IsEmpty { get; set; }

        public bool OverrideCredential { get; set; }

        public string PamCredentialId { get; set; }

        public string PamCredentialName { get; set; }

        public string Password { get; set; }

        public string PersonalCredentialConnectionID { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Drops the credentials kept in the override, so that the entry's own ones are used.
        /// </summary>
        public void ClearConnectionCredentials()
        {
            CredentialConnectionID = null;
            CredentialConnectionGroup = null;
            CredentialDynamicValue = null;
            CredentialDynamicDescription = null;
            PersonalCredentialConnectionID = null;
            PamCredentialId = null;
            PamCredentialName = null;
            Credentials = null;
            CredentialsConnection = null;
            UserName = null;
            Domain = null;
            Password = null;
        }
    }
}
