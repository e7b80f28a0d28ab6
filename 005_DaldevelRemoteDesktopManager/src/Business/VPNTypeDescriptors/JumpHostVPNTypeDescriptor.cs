/*
 * Describes the embedded-only jump host type, which is flagged as existing and keeps no
 * credentials. The getters return null and the setters discard their values for any connection.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class JumpHostVPNTypeDescriptor : VPNTypeDescriptor
    {
        /// <summary>
        /// Sets no Category, unlike most descriptors here, so it keeps the base class default.
        /// </summary>
        public JumpHostVPNTypeDescriptor() : base(BusinessResources.VPNApplication_JumpHost, SvgNames.Jump)
        {
            IsEmbeddedOnly = true;
        }

        public override VPNApplication Application => VPNApplication.JumpHost;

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

        /// <summary>
        /// Left empty, so no domain is kept and GetDomain still returns null.
        /// </summary>
        public override void SetDomain(Connection connection, string domain)
        {
        }

        public override void SetPassword(Connection connection, string password)
        {

        }

        public override void SetUserName(Connection connection, string userName)
        {

        }

    }
}
