/*
 * Service contract that answers support questions as bools, for a connection type descriptor or
 * for a sub-type string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    public interface ISupportService : IService
    {
        bool IsAddSupport(IConnectionTypeDescriptor descriptor);

        bool IsSubTypeSupported(string subType);

        bool IsSupported(IConnectionTypeDescriptor descriptor);
    }
}
