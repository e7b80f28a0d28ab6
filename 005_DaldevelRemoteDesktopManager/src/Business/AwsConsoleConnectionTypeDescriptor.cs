using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// AWS dashboard descriptor, shown in the browser category and without credentials or
    /// connection overrides.
    /// </summary>
    public class AwsConsoleConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public AwsConsoleConnectionTypeDescriptor() : base(UIResources.gbAmazonAWSDashboard, ConnectionType.AwsConsole, SvgNames.AwsConsole)
        {
            //Those overrides have to be set in the constructor of the descriptor, they won't refresh otherwise when using the Developer Kit.  The developper will still be able to override them.
            SupportConnectionOverrides = false;
            
            ConnectionCategory = ConnectionCategory.Browser;
            SupportCredentialRepository = false;
            SupportCredentials = false;
            SupportBuiltIn = true;
        }

        public override string[] Keywords
        {
            get { return new string[] { "ROLE", "INSTANCE" }; }
        }

        /// <summary>
        /// The sub-type is ignored, so every connection of this type matches.
        /// </summary>
        public override bool IsOfType(ConnectionType connectionType, string connectionSubType)
        {
            return this.ConnectionType == connectionType;
        }
    }
}
