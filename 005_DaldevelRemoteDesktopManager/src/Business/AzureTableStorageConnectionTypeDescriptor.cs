using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

using RemoteDesktopManager.AddOn;


namespace Daldevel.RemoteDesktopManager.Business
{
    public class AzureTableStorageConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// Deprecated Azure Table Storage descriptor, in the browser category and without
        /// credentials or connection overrides.
        /// </summary>
        public AzureTableStorageConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_AzureTableStorage, ConnectionType.AzureTableStorage, SvgNames.AzureTableStorage)
        {
            //Those overrides have to be set in the constructor of the descriptor, they won't refresh otherwise when using the Developer Kit.  The developper will still be able to override them.
            SupportConnectionOverrides = false;

            ConnectionCategory = ConnectionCategory.Browser;
            SupportCredentialRepository = false;
            SupportCredentials = false;
            SupportBuiltIn = true;
            IsDeprecated = true;
        }

        public override string[] Keywords
        {
            get { return new string[] { "STORAGE", "TABLE", "AZURE" }; }
        }

        /// <summary>
        /// The sub-type is ignored, so every AzureTableStorage connection matches this descriptor
        /// whatever its sub-type.
        /// </summary>
        public override bool IsOfType(ConnectionType connectionType, string connectionSubType)
        {
            return this.ConnectionType == connectionType;
        }
    }
}
