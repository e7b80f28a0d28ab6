/*
 * Describes a built-in browser-category connection type that offers no credentials, no credential
 * repository and no connection overrides. IsOfType compares only the connection type, so a
 * connection of this type matches whatever its sub type is, null included.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class AzureConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public AzureConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_Azure, ConnectionType.Azure, SvgNames.AzureConsole)
        {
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

        public override bool IsOfType(ConnectionType connectionType, string connectionSubType)
        {
            return this.ConnectionType == connectionType;
        }
    }
}
