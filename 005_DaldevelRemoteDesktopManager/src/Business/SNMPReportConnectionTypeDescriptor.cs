/*
 * Describes the SNMP report connection type to the ConnectionTypeDescriptor base. The constructor
 * passes a resource name, the enum value and an SVG icon to the base, then sets capability flags:
 * embedded and built-in use with credentials are allowed, while external launch, fullscreen and
 * ping are turned off.
 */
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SNMPReportConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_FILE_NAME_GET = "snmpget.exe";
        public const string APPLICATION_FILE_NAME_STATUS = "snmpstatus.exe";
        public const string APPLICATION_FILE_NAME_WALK = "snmpwalk.exe";
        public const string APPLICATION_NAME = "Net-SNMP";

        public SNMPReportConnectionTypeDescriptor() : base(Properties.BusinessResources.ConnectionType_SNMPReport, ConnectionType.SNMPReport, Managers.SvgNames.SNMP)
        {
            IsMisc = true;
            SupportExternal = false;
            SupportEmbedded = true;
            SupportFullscreen = false;
            SupportPing = false;
              ConnectionCategory = ConnectionCategory.Misc;
            SupportConnectionOverrides = true;
            SupportCredentialRepository = true;
            SupportCredentials = true;
            SupportBuiltIn = true;
        }

        public override string[] Keywords => new[] { "SNMP", "INVENTORY", "REMOTE", "INFORMATION" };

        /// <summary>
        /// Always returns an empty string, so this type supplies no launch parameter whatever the
        /// connection holds; the connection argument is never read.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }
    }
}
