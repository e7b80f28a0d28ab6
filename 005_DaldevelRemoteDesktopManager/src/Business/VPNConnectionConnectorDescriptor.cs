/*
 * Declares the VPN connector descriptor, which adds nothing to its base class beyond a
 * parameterless constructor that calls base().
 */
using Daldevel.IdentityModel;
using System.Security.Cryptography;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class VPNConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        public VPNConnectionConnectorDescriptor() : base() { }
    }
}
