using System;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV3
{
    /// <summary>
    /// An object of a Royal TS 3 document; every value is kept as the text the file holds. Objects
    /// refer to each other by ID (ParentID, CredentialId, SecureGatewayID).
    /// </summary>
    [Serializable]
    public abstract class RoyalBase : ICredential
    {
        public string Created { get; set; }

        public string CreatedBy { get; set; }

        public string CredentialFromParent { get; set; }

        public string CredentialId { get; set; }

        public string CredentialMode { get; set; }

        public string CredentialName { get; set; }

        public string CredentialPassword { get; set; }

        public string CredentialUsername { get; set; }

        public string Description { get; set; }

        public string ID { get; set; }

        public string Name { get; set; }

        public string ParentID { get; set; }

        public string SecureGatewayFromParent { get; set; }

        public string SecureGatewayID { get; set; }
    }
}
