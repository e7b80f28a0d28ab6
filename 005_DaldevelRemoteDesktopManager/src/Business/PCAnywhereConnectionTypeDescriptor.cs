/*
 * Registers the PCAnywhere connection type with its name and icon, flagged as deprecated. Every
 * accessor comes unchanged from the ConnectionTypeDescriptor base.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PCAnywhereConnectionTypeDescriptor : ConnectionTypeDescriptor
    {

        #region Constructors

        public PCAnywhereConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_PCAnywhere, ConnectionType.PCAnywhere, SvgNames.PCAnywhere)
        {
            IsDeprecated = true;
        }
        #endregion
    }
}
