using System;
using Core.Graphics;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// Base of the VPN add-ons. An add-on gives its ID, name and description and opens and closes
    /// its VPN; by default it has no images and takes no credentials, so the Set methods return
    /// the properties unchanged.
    /// </summary>
    public abstract class BaseVPNAddOn2 : IVPNAddOn2
    {
        public abstract string AddOnDescription { get; }

        public abstract Guid AddOnID { get; }

        public virtual IImage LargeImage => null;

        public abstract string Name { get; }

        public virtual IImage SmallImage => null;

        public virtual bool SupportCredentials => false;

        public abstract bool Close(string vpnName, string properties);

        public abstract VPNOpenResult Open(string properties);

        public virtual string SetDomain(string properties, string domain)
        {
            return properties;
        }

        public virtual string SetPassword(string properties, string password)
        {
            return properties;
        }

        public virtual string SetUserName(string properties, string userName)
        {
            return properties;
        }
    }
}
