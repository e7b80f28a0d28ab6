#if !MAC
using System.Windows.Forms;
using System.Windows.Forms.Design;
#endif

#region

using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

#endregion

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ContactDescriptor : ConnectionTypeDescriptor
    {

        public ContactDescriptor() : base(BusinessResources.ConnectionType_Contact, ConnectionType.Contact, SvgNames.Contact)
        {
            SupportOpen = true;
            SupportExternal = false;
            SupportEmbedded = false;
            SupportFullscreen = false;
            SupportPing = false;
            ConnectionCategory = ConnectionCategory.Document;
            SupportConnectionOverrides = false;
            SupportCredentialRepository = false;
            SupportCredentials = false;
        }

        public override string DefaultOS
        {
            get
            {
                return "None";
            }
        }

        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }
    }
}
