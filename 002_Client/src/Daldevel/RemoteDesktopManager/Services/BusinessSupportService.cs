/*
 * Exposes SupportManager.IsSupported as an instance service, so callers holding
 * IBusinessSupportService can check a connection type descriptor.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class BusinessSupportService : IBusinessSupportService
    {
        #region Methods
        public Boolean IsSupported(IConnectionTypeDescriptor descriptor)
        {
            return SupportManager.IsSupported(descriptor);
        }

        #endregion

    }
}
