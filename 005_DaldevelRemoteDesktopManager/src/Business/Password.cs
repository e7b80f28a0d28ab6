/*
 * A serializable password record for XML. Name maps to a "Title" element and the secret to a
 * "Password" element, and the secret is held only as a SecureString.
 */
using System;
using System.Security;
using System.Xml.Serialization;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class Password
    {
        public int AccountTypeID { get; set; }
        public bool AllowExport { get; set; }
        public string Description { get; set; }
        public string ExpiryDate { get; set; }
        public string GenericField1 { get; set; }
        public string GenericField10 { get; set; }
        public string GenericField2 { get; set; }
        public string GenericField3 { get; set; }
        public string GenericField4 { get; set; }
        public string GenericField5 { get; set; }
        public string GenericField6 { get; set; }
        public string GenericField7 { get; set; }
        public string GenericField8 { get; set; }
        public string GenericField9 { get; set; }
        [XmlElement("Title")]
        public string Name { get; set; }
        public string Notes { get; set; }
        public int PasswordID { get; set; }
        /// <summary>
        /// The getter always returns null, so serializing never writes the secret back out. The
        /// setter is how deserialized text reaches SecurePassword.
        /// </summary>
        [XmlElement("Password")]
        public string PasswordString
        {
            get { return null; }
            set { SecurePassword = value.ToSecureString(); }
        }

        /// <summary>
        /// Kept out of XML, and settable only through PasswordString.
        /// </summary>
        [XmlIgnore]
        public SecureString SecurePassword { get; private set; }
        public string URL { get; set; }
        public string Username { get; set; }
    }
}
