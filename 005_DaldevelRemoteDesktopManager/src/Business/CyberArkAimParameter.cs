using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The parameters of a password query to CyberArk AIM.
    /// </summary>
    public class CyberArkAimParameter
    {
        public string AimUrl { get; set; }

        public string AppID { get; set; }

        public CyberArkAimCertificateMode CertificateMode { get; set; }

        public string CertificateThumbprint { get; set; }

        public string Folder { get; set; }

        public string Object { get; set; }

        public string PromptForReason { get; set; }

        public string Safe { get; set; }
    }
}
