using System.IO;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the SecurityKey column of a user keeps: the user's two-factor settings.
    /// </summary>
    public class SecurityKeyInfo
    {
        public TwoFactorInfo TwoFactorInfo { get; set; }

        public string UserInfoID { get; set; }

        public string ToXml()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(SecurityKeyInfo)).Serialize(writer, this);
                return writer.ToString();
            }
        }
    }
}
