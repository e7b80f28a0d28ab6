using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// The CredentialsSaveProperties fragment of a session list item: saved credentials (the password is encrypted).
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class CredentialsSaveProperties
    {
        public string Username { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public bool AlwaysPromptForPassword { get; set; }
    }
}
