/*
 * Base class for VPN types: each subclass names its VPNApplication and says how to store a user
 * name and password on a connection, while this class supplies defaults for images, capabilities,
 * identity and ordering. Identity is Application plus an optional subtype, which TypeID, NameID
 * and IsOfType combine. IsOpened(Connection) caches the answer of the protected
 * IsOpened(VPNConnection) per connection for 100 ms, and IsSupported is computed once through
 * SupportService. Unless overridden, the virtual members report no credentials, no host and no
 * opened connections.
 */
using System;

using System.Collections.Generic;
using Core.Graphics;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Controls;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public abstract class VPNTypeDescriptor
        : BaseDescriptor, IImageItem
        , IConnectionTypeDescriptor
        , ITypeDescriptor
        , IVPNTypeDescriptor
        , IComparable
    {
        /// <summary>
        /// Identifies the VPN client; combined with ApplicationSubType it forms TypeID and NameID.
        /// </summary>
        public abstract VPNApplication Application { get; }

        public abstract void SetPassword(Connection connection, string password);

        public abstract void SetUserName(Connection connection, string userName);

        protected VPNTypeDescriptor(string name)
            : this(name, null, null, null)
        {
        }

        protected VPNTypeDescriptor(string name, string svgName)
            : this(name, null, null, svgName)
        {
        }

        /// <summary>
        /// Per-connection cache of the last open-state query, used only by IsOpened(Connection); an
        /// entry is added on the first query and kept for the life of the descriptor.
        /// </summary>
        private readonly Dictionary<Connection, VPNIsOpened> connections = new Dictionary<Connection, VPNIsOpened>();

        /// <summary>
        /// Both shorter constructors chain here, passing null for the small and large images.
        /// </summary>
        protected VPNTypeDescriptor(string name, Image smallImage, Image largeImage, string svgName)
        {
            this.Name = name;
            this.SvgName = svgName;
            this.SetImages(smallImage, largeImage);
        }

        /// <summary>
        /// Empty by default, meaning no subtype; subclasses override it to split one application
        /// into several types.
        /// </summary>
        public virtual string ApplicationSubType
        {
            get { return string.Empty; }
        }

        public VPNTypeCategory Category { get; set; }

        public string[] ConnectionSubTypeValues
        {
            get { return ArrayUtils.Empty; }
        }

        public string DisplayName
        {
            get { return this.Name; }
        }

        public virtual bool Existing
        {
            get { return false; }
        }

        public IImage Image
        {
            get { return this.DefaultSmallImage; }
        }

        public override ImagePaletteType ImagePaletteType
        {
            get { return ImagePaletteType.VPN; }
        }

        private InstallationPathInfo[] installationPathInfos;

        /// <summary>
        /// The getter replaces null with an empty array, so readers never get null, even after the
        /// setter stores null.
        /// </summary>
        public virtual InstallationPathInfo[] InstallationPathInfos
        {
            get
            {
                if (installationPathInfos == null)
                {
                    installationPathInfos = new InstallationPathInfo[0];
                }

                return installationPathInfos;
            }
            set
            {
                this.installationPathInfos = value;
            }
        }

        public bool IsAddOn { get; set; }

        public bool IsDeprecated { get; protected set; }

        public bool IsEmbeddedOnly { get; protected set; }

        public bool IsExcludedFromFree { get; set; }

        public bool IsGeneral { get; set; }

        public bool IsIntegratedAddOn { get; set; }

        public bool IsMisc { get; set; }

        public bool IsOptionalAddOn { get; set; }

        private bool? isSupported;

        /// <summary>
        /// Computed on the first read and cached in isSupported, so later changes that
        /// SupportService would see are not picked up.
        /// </summary>
        public bool IsSupported
        {
            get
            {
                if (this.isSupported == null)
                {
                    this.isSupported = SupportService.IsSupported(this);
                }

                return this.isSupported.Value;
            }
        }

        public bool IsSystem => false;

        public string[] Keywords { get; protected set; }

        public override string NameID
        {
            get { return NameIDManager.GetNameID(this.Application, this.SubType); }
        }

        public string SubType
        {
            get { return this.ApplicationSubType; }
        }

        public virtual bool SupportCredentials
        {
            get { return false; }
        }

        public virtual bool SupportDynamicPort
        {
            get { return false; }
        }

        public bool SupportHostRepository { get; protected set; }

        public virtual bool SupportOpenWithoutVPN
        {
            get { return true; }
        }

        public virtual bool SupportVPNClose
        {
            get { return true; }
        }

        public virtual bool SupportVPNOpen
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the application name alone when there is no subtype, otherwise the two joined:
        /// an application named Foo with subtype "Bar" gives "FooBar".
        /// </summary>
        public string TypeID
        {
            get
            {
                if (string.IsNullOrEmpty(this.ApplicationSubType))
                {
                    return this.Application.ToString();
                }

                return this.Application + this.ApplicationSubType;
            }
        }

        /// <summary>
        /// Boxed Application, the kind of value that IsOfType(object, string) and ToVPNApplication
        /// expect.
        /// </summary>
        public object TypeValue => this.Application;

        /// <summary>
        /// Null maps to Undefined. Any other value is cast, so a value that is not a boxed
        /// VPNApplication or its underlying type throws InvalidCastException.
        /// </summary>
        public static VPNApplication ToVPNApplication(object connectionTypeValue)
        {
            if (connectionTypeValue == null)
            {
                return VPNApplication.Undefined;
            }

            return (VPNApplication)connectionTypeValue;
        }

        /// <summary>
        /// Orders descriptors by Name, ordinal and case-sensitive; this instance counts as less
        /// than any object that is not a VPNTypeDescriptor, null included.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            var other = obj as VPNTypeDescriptor;
            if (other == null)
            {
                return -1;
            }

            return string.CompareOrdinal(this.Name, other.Name);
        }

        /// <summary>
        /// The factory picks the opener from this descriptor.
        /// </summary>
        public virtual VPNOpener CreateOpener()
        {
            return VPNOpenerFactory.OpenerForVPNTypeDescriptor(this);
        }

        public void CultureChanged()
        {
        }

        public virtual string GetDomain(Connection connection)
        {
            return null;
        }

        public virtual string GetHost(Connection connection)
        {
            return null;
        }

        public Image GetLargeImage(string connectionSubType)
        {
            return this.DefaultLargeImage;
        }

        public virtual OpenedConnection[] GetOpenedConnections()
        {
            return new OpenedConnection[0];
        }

        public virtual string GetPassword(Connection connection)
        {
            return null;
        }

        public Image GetSmallImage(string connectionSubType)
        {
            return this.DefaultSmallImage;
        }

        public string[] GetSubModes()
        {
            return ArrayUtils.Empty;
        }

        public virtual string GetUserName(Connection connection)
        {
            return null;
        }

        public virtual bool IsConnectionSupported(Connection connection)
        {
            return true;
        }

        public virtual bool IsOfType(VPNApplication connectionType, string connectionSubType)
        {
            // Subtypes compare case-insensitively, with null treated as empty: a null subtype
            // matches "", and "abc" matches "ABC".
            return this.Application == connectionType && StringUtils.NullToEmpty(this.SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper();
        }

        public bool IsOfType(object connectionType, string connectionSubType)
        {
            // Converts the untyped connection type through ToVPNApplication, so null becomes
            // Undefined before the comparison.
            return this.IsOfType(VPNTypeDescriptor.ToVPNApplication(connectionType), connectionSubType);
        }

        /// <summary>
        /// Answers from the cache when the last query for this connection is under 100 ms old;
        /// otherwise it asks IsOpened(VPNConnection) and records the time. For example, two calls
        /// 40 ms apart query once, and a third call at 150 ms queries again. Any exception,
        /// including one from a null connection, yields false.
        /// </summary>
        public virtual bool IsOpened(Connection connection)
        {
            try
            {
                VPNIsOpened vpnCache;
                if (!this.connections.ContainsKey(connection))
                {
                    // On the first query for a connection no cached value exists, so the state is
                    // always fetched.
                    vpnCache = new VPNIsOpened { IsOpened = this.IsOpened(connection.VPN), LastQuery = DateTime.Now };
                    this.connections.Add(connection, vpnCache);
                    return vpnCache.IsOpened;
                }
                else
                {
                    vpnCache = this.connections[connection];
                    if ((DateTime.Now - vpnCache.LastQuery).TotalMilliseconds < 100)
                    {
                        return vpnCache.IsOpened;
                    }

                    vpnCache.IsOpened = this.IsOpened(connection.VPN);
                    vpnCache.LastQuery = DateTime.Now;
                    return vpnCache.IsOpened;
                }
            }
            catch
            {
                return false;
            }
        }

        public virtual void SetDomain(Connection connection, string domain)
        {
        }

        public virtual void SetDynamicPort(Connection vpn, int port)
        {
        }

        public virtual void SetHost(Connection connection, string host)
        {
        }

        public override string ToString()
        {
            return this.Name;
        }

        public string TypeName(Connection connection)
        {
            return this.Name;
        }

        /// <summary>
        /// Reports closed by default; subclasses that can detect an open tunnel override this, and
        /// the public overload caches the answer.
        /// </summary>
        protected virtual bool IsOpened(VPNConnection vpn)
        {
            return false;
        }

        /// <summary>
        /// Holds the cached open state and the DateTime.Now at which it was read; the public
        /// IsOpened updates it in place.
        /// </summary>
        private class VPNIsOpened
        {
            internal bool IsOpened { get; set; }

            internal DateTime LastQuery { get; set; }
        }
    }
}
