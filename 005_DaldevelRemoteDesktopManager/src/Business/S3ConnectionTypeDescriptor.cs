/*
 * Describes the Amazon S3 connection type in the Cloud category, which can run embedded but not
 * externally. The access key ID serves as both the parameter and the user name, and the secret
 * access key serves as the password. Only getters are overridden here; writing these values is
 * left to the base class.
 */
using Daldevel.RemoteDesktopManager.Data;

using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{

    public class S3ConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public S3ConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_S3, ConnectionType.S3, SvgNames.S3)
        {
            this.ConnectionCategory = ConnectionCategory.Cloud;
            this.SupportEmbedded = true;
            this.SupportExternal = false;
            this.SupportBuiltIn = true;
            this.SupportConnectionOverrides = false;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;

        }
        public override string DefaultOS
        {
            // Reports "None" as the operating system instead of a platform name.
            get { return "None"; }
        }

        public override string[] Keywords
        {
            get { return new[] { "AMAZON", "CLOUD" }; }
        }

        public override string GetParameter(Connection connection)
        {
            return connection.S3.AccessKeyId;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection?.S3.AccessKeyId;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection?.S3.SecretAccessKeyID;
        }
    }
}
