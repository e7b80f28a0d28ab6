/*
 * Specializes the base type service for contact types. It exposes all descriptors as an array and
 * looks up one, or its type ID, by type and sub-type string.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IContactTypeService : IBaseConnectionTypeService<ContactConnectionType, ContactTypeDescriptor>
    {
        ContactTypeDescriptor[] Descriptors { get; }
        ContactTypeDescriptor Find(ContactConnectionType connectionType, string connectionSubType);
        string GetTypeID(ContactConnectionType connectionType, string connectionSubType);
    }
}
