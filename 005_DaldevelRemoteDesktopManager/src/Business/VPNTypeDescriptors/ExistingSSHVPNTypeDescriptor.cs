/*
 * Describes the embedded-only existing SSH type, which holds no credentials. Domain, user name and
 * password getters always return null, and the setters ignore their input, even for a null
 * connection.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class ExistingSSHVPNTypeDescriptor : VPNTypeDescriptor
    {
        public ExistingSSHVPNTypeDescriptor() : base(BusinessResources.VPNApplication_SSH, SvgNames.Ssh)
        {
            Category = VPNTypeCategory.Open;
            IsEmbeddedOnly = true;
        }

        public override VPNApplication Application => VPNApplication.SSH;

        /// <summary>
        /// Flags the type as Existing, as every embedded-only descriptor shown here does.
        /// </summary>
        public override bool Existing => true;

        public override string GetDomain(Connection connection)
        {
            return null;
        }

        public override string GetPassword(Connection connection)
        {
            return null;
        }

        public override string GetUserName(Connection connection)
        {
            return null;
        }

        public override void SetDomain(Connection connection, string domain)
        {

        }

        /// <summary>
        /// Left empty, so the password is not stored and GetPassword still returns null.
        /// </summary>
        public override void SetPassword(Connection connection, string password)
        {

        }

        public override void SetUserName(Connection connection, string userName)
        {

        }
    }
}
