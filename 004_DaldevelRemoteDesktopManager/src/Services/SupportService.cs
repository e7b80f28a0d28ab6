/*
 * Answers whether a connection type descriptor or a subtype string is supported, or allows adding,
 * by handing each question to SupportManager.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal and other assemblies use it
    /// through ISupportService.
    /// </summary>
    class SupportService : ISupportService
    {
        public string ServiceName => "SupportService";

        public bool IsAddSupport(IConnectionTypeDescriptor descriptor)
        {
            return SupportManager.IsAddSupport(descriptor);
        }

        public bool IsSubTypeSupported(string subType)
        {
            return SupportManager.IsSubTypeSupported(subType);
        }

        public bool IsSupported(IConnectionTypeDescriptor descriptor)
        {
            return SupportManager.IsSupported(descriptor);
        }
    }
}
