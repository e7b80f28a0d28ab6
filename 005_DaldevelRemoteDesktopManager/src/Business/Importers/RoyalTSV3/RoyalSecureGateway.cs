using System;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV3
{
    /// <summary>
    /// A secure gateway (SSH tunnel) other connections go through.
    /// </summary>
    [Serializable]
    public class RoyalSecureGateway : RoyalBase
    {
        public string SecureGatewayCredentialID { get; set; }

        public string SecureGatewayCredentialMode { get; set; }

        public string SecureGatewayCredentialName { get; set; }

        public string SecureGatewayHost { get; set; }

        public string SecureGatewayPassword { get; set; }

        public string SecureGatewayPort { get; set; }

        public string SecureGatewayUsername { get; set; }
    }
}
