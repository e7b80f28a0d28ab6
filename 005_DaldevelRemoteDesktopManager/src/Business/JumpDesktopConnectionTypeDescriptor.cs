/*
 * Registers the JumpDesktop connection type with its display name, type value and icon. It sets no
 * flags and overrides no accessors, so all of its behavior comes from the ConnectionTypeDescriptor
 * base.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class JumpDesktopConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        #region Constructors

        public JumpDesktopConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_JumpDesktop, ConnectionType.JumpDesktop, SvgNames.JumpDesktop)
        {
        }

        #endregion    
    }
}
