/*
 * Exposes contact-type descriptors and lookups by forwarding to the static ContactTypeManager. The
 * public Descriptors property returns the general IConnectionTypeDescriptor array, and two
 * explicit interface implementations hand back that same array cast to ContactTypeDescriptor[], a
 * reference conversion that makes no copy.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public class ContactTypeService : IContactTypeService
    {
        public string ServiceName => "ContactTypeService";

        public RemoteDesktopManager.Business.IConnectionTypeDescriptor[] Descriptors => RemoteDesktopManager.Managers.ContactTypeManager.Descriptors;

        RemoteDesktopManager.Business.ContactTypeDescriptor[] IBaseConnectionTypeService<ContactConnectionType, RemoteDesktopManager.Business.ContactTypeDescriptor>.Descriptors
        {
            get
            {
                // The cast succeeds only when the array's runtime element type is
                // ContactTypeDescriptor or derives from it; any other array throws
                // InvalidCastException, and a null array comes back as null.
                return (RemoteDesktopManager.Business.ContactTypeDescriptor[])this.Descriptors;
            }
        }

        RemoteDesktopManager.Business.ContactTypeDescriptor[] IContactTypeService.Descriptors
        {
            get
            {
                return (RemoteDesktopManager.Business.ContactTypeDescriptor[])this.Descriptors;
            }
        }

        public Business.ContactTypeDescriptor Find(ContactConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ContactTypeManager.Find(connectionType, connectionSubType);
        }

        public string GetTypeID(ContactConnectionType connectionType, string connectionSubType)
        {
            return RemoteDesktopManager.Managers.ContactTypeManager.GetTypeID(connectionType, connectionSubType);
        }
    }
}
