/*
 * Describes the embedded-only Wayk Bastion type, which the descriptor treats as existing and does
 * not open or close. Its opener reports the connection as already open. It applies only to
 * RdpConfigured, RDPFile and FilePServ connections, and it discards any credentials given to it.
 */
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class WaykBastionVPNTypeDescriptor : VPNTypeDescriptor
    {
        public WaykBastionVPNTypeDescriptor() : base(BusinessResources.VPNApplication_WaykBastion, SvgNames.WaykDen)
        {
            Category = VPNTypeCategory.Open;
            IsEmbeddedOnly = true;
        }

        public override VPNApplication Application => VPNApplication.WaykBastion;

        public override bool Existing => true;

        /// <summary>
        /// Both close and open support are switched off, consistent with an opener that only
        /// reports success.
        /// </summary>
        public override bool SupportVPNClose => false;

        public override bool SupportVPNOpen => false;

        /// <summary>
        /// Returns a new opener on every call, and that opener starts nothing.
        /// </summary>
        public override VPNOpener CreateOpener()
        {
            return new VPNExistingWaykBastionOpener();
        }

        /// <summary>
        /// Returns true only for the RdpConfigured, RDPFile and FilePServ connection types. A null
        /// connection or any other type returns false.
        /// </summary>
        public override bool IsConnectionSupported(Connection connection)
        {
            bool supported = false;

            if (connection != null)
            {
                switch (connection.ConnectionType)
                {
                    case ConnectionType.RdpConfigured:
                    case ConnectionType.RDPFile:
                    case ConnectionType.FilePServ:
                        supported = true;
                        break;
                }
            }
            return supported;
        }

        /// <summary>
        /// Credentials are not stored for this type, so both setters discard their input.
        /// </summary>
        public override void SetPassword(Connection connection, string password)
        {
        }

        public override void SetUserName(Connection connection, string userName)
        {
        }

    }
}
