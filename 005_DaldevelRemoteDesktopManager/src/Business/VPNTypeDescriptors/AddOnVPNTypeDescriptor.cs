/*
 * Describes a VPN type supplied by an add-on, taking its name, images and identity from the
 * wrapped IVPNAddOn. Credential and host reads go through the add-on only when it is a
 * BaseVPNAddOn2, calling its GetDomain, GetHost, GetPassword or GetUserName by reflection with the
 * VPN's add-on property data. Writes go through IVPNAddOn2 setters that return new property data,
 * and that data replaces the stored data. A null connection, or an add-on without the needed
 * interface, yields null or leaves the data unchanged.
 */
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;
using System.Reflection;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class AddOnVPNTypeDescriptor : VPNTypeDescriptor
    {
        /// <summary>
        /// Uses the add-on's name as the descriptor name and flags the descriptor as add-on based.
        /// </summary>
        public AddOnVPNTypeDescriptor(IVPNAddOn vpnAddOn) : base(vpnAddOn.Name)
        {
            AddOn = vpnAddOn;
            IsAddOn = true;
        }

        public IVPNAddOn AddOn { get; private set; }

        /// <summary>
        /// Null when the add-on implements only IVPNAddOn, and each member that needs the extended
        /// interface checks for this first.
        /// </summary>
        public IVPNAddOn2 AddOn2 => AddOn as IVPNAddOn2;

        public override VPNApplication Application => VPNApplication.AddOn;

        /// <summary>
        /// Application is AddOn for every instance, so the add-on's ID in string form is what tells
        /// one add-on VPN type from another.
        /// </summary>
        public override string ApplicationSubType => AddOn.AddOnID.ToString();

        public override Image DefaultLargeImage => Daldevel.Drawing.Image.FromIImage(AddOn.LargeImage);

        public override Image DefaultSmallImage => Daldevel.Drawing.Image.FromIImage(AddOn.SmallImage);

        /// <summary>
        /// True only when the add-on implements IVPNAddOn2 and also reports credential support
        /// itself.
        /// </summary>
        public override bool SupportCredentials => AddOn2 != null && AddOn2.SupportCredentials;

        /// <summary>
        /// Opener selection is left to the factory, which receives this descriptor.
        /// </summary>
        public override VPNOpener CreateOpener()
        {
            return VPNOpenerFactory.OpenerForAddOnVPNTypeDescriptor(this);
        }

        public override string GetDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            var vpn = connection.VPN;
            var vpnAddOn2 = AddOn2 as BaseVPNAddOn2;
            // Returns null without a VPN section or without a BaseVPNAddOn2 add-on. Otherwise it
            // calls the add-on's own GetDomain by name.
            if (vpn == null || vpnAddOn2 == null)
            {
                return null;
            }

            return GetMethodValue(vpn, vpnAddOn2, "GetDomain");
        }

        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            var vpn = connection.VPN;
            var vpnAddOn2 = AddOn2 as BaseVPNAddOn2;
            if (vpn == null || vpnAddOn2 == null)
            {
                return null;
            }

            return GetMethodValue(vpn, vpnAddOn2, "GetHost");
        }

        public override string GetPassword(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            var vpn = connection.VPN;
            var vpnAddOn2 = AddOn2 as BaseVPNAddOn2;

            if (vpnAddOn2 == null)
            {
                return null;
            }

            return GetMethodValue(vpn, vpnAddOn2, "GetPassword");
        }

        public override string GetUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            var vpn = connection.VPN;
            var vpnAddOn2 = AddOn2 as BaseVPNAddOn2;
            if (vpnAddOn2 == null)
            {
                return null;
            }

            return GetMethodValue(vpn, vpnAddOn2, "GetUserName");

        }

        public override void SetDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            var vpn = connection.VPN;
            if (AddOn2 == null) { return; }
            // The add-on setter returns the updated property data, which is written back over the
            // VPN's add-on properties. SetPassword and SetUserName follow the same
            // replace-on-write pattern.
            vpn.AddOn.Properties = AddOn2.SetDomain(vpn.AddOn.Properties, domain);
        }

        public override void SetPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return;
            }

            var vpn = connection.VPN;
            if (AddOn2 == null) { return; }
            vpn.AddOn.Properties = AddOn2.SetPassword(vpn.AddOn.Properties, password);
        }

        public override void SetUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            var vpn = connection.VPN;
            if (AddOn2 == null) { return; }
            vpn.AddOn.Properties = AddOn2.SetUserName(vpn.AddOn.Properties, userName);
        }

        /// <summary>
        /// Looks up an instance method with the given name, public or non-public, on the add-on's
        /// runtime type. It invokes that method with the VPN's add-on property data as the only
        /// argument, and returns null when no such method exists or when the result is not a
        /// string.
        /// </summary>
        private string GetMethodValue(VPNConnection vpnConnection, BaseVPNAddOn2 vpnAddOn2, string method)
        {
            MethodInfo methodInfo = vpnAddOn2.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (methodInfo == null)
            {
                return null;
            }

            return methodInfo.Invoke(vpnAddOn2, new object[] { vpnConnection.AddOn.Properties }) as string;
        }
    }
}
