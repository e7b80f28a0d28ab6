/*
 * Adapts an add-on object implementing ISessionAddOn into a connection type descriptor, so the
 * rest of the program can treat add-on sessions like built-in types. The constructor probes once
 * for the newer interfaces ISessionAddOn2 through ISessionAddOn5 and keeps each cast, or null.
 * Later members check the cast they need and fall back to a neutral value (null, -1, false, an
 * empty array or the base behaviour) when the add-on does not implement it. Host, credential and
 * port values are not kept in the descriptor: they are read from and written back into
 * connection.AddOn.Properties through the add-on, which returns the updated properties text.
 */
using Daldevel.RemoteDesktopManager.Managers;

using RemoteDesktopManager.AddOn;
using Daldevel.Drawing;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class AddOnConnectionTypeDescriptor : ConnectionTypeDescriptor, IAddOnDescriptor
    {
        /// <summary>
        /// Stays null unless the add-on implements ISessionAddOn3; Keywords returns whatever that
        /// interface gave at construction, without copying.
        /// </summary>
        private readonly string[] keywords;
        /// <summary>
        /// Lazy caches for DefaultLargeImage and DefaultSmallImage; once set they are returned as
        /// is and never rebuilt.
        /// </summary>
        private Image largeImage;
        private Image smallImage;

        #region Constructors

        public AddOnConnectionTypeDescriptor(ISessionAddOn sessionAddOn) : base(sessionAddOn.Name, ConnectionType.AddOn, Image.FromIImage(sessionAddOn.SmallImage), Image.FromIImage(sessionAddOn.LargeImage))
        {
            IsAddOn = true;
            SessionAddOn = sessionAddOn;
            // The add-on ID as text; it is the only entry of ConnectionSubTypeValues and is passed
            // along when opened connections are collected.
            SubType = sessionAddOn.AddOnID.ToString();

            SupportEmbedded = sessionAddOn.SupportEmbedded;
            SupportExternal = sessionAddOn.SupportExternal;

            //Those default have to be set in the constructor of the descriptor, they won't refresh otherwise when using the Developer Kit.  The developper will still be able to override them.
            ConnectionCategory = ConnectionCategory.Launch;

            // Each as-cast yields null when the add-on lacks that version, and the members below
            // test these fields to choose between the add-on's answer and a fallback.
            SessionAddOn2 = sessionAddOn as ISessionAddOn2;
            SessionAddOn3 = sessionAddOn as ISessionAddOn3;
            SessionAddOn4 = sessionAddOn as ISessionAddOn4;
            SessionAddOn5 = sessionAddOn as ISessionAddOn5;

            if (SessionAddOn2 != null)
            {
                SupportPreConnect = SessionAddOn2.SupportPreConnect;
                // The add-on's category number is cast straight to ConnectionCategory, replacing
                // the Launch default set just above.
                ConnectionCategory = (ConnectionCategory)SessionAddOn2.ConnectionCategory;
            }

            if (SessionAddOn3 != null)
            {
                SupportCredentialRepository = SessionAddOn3.SupportCredentialRepository;
                SupportCredentials = SessionAddOn3.SupportCredentials;
                SupportReconnectEmbedded = SessionAddOn3.SupportReconnect;
                SupportLogCloseEmbedded = SessionAddOn3.SupportLogCloseEmbedded;
                SupportLogCloseExternal = SessionAddOn3.SupportLogCloseExternal;
                keywords = SessionAddOn3.Keywords;
                SupportBatchEdit = SessionAddOn3.SupportBatchEdit;
            }
            else
            {
                // Without ISessionAddOn3 the type offers no credentials and no embedded reconnect,
                // logs closes only for external sessions, and keywords stays null.
                SupportCredentialRepository = false;
                SupportCredentials = false;
                SupportReconnectEmbedded = false;
                SupportLogCloseEmbedded = ConnectionLogCloseMode.No;
                SupportLogCloseExternal = ConnectionLogCloseMode.Yes;
            }

            SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        #endregion
        #region Properties

        public override string[] ConnectionSubTypeValues => new[] { SubType };

        public override Image DefaultLargeImage
        {
            get
            {
                // Example: on the first call with a null SessionAddOn.LargeImage the stock
                // ImageResources.SessionAddOnLarge is stored, and every later call returns that
                // stored image.
                if (largeImage != null)
                {
                    return largeImage;
                }

                if (SessionAddOn.LargeImage == null)
                {
                    largeImage = ImageResources.SessionAddOnLarge;
                }
                else
                {
                    largeImage = Image.FromIImage(SessionAddOn.LargeImage);
                }

                return largeImage;
            }
        }

        public override Image DefaultSmallImage
        {
            get
            {
                if (smallImage != null)
                {
                    return smallImage;
                }

                if (SessionAddOn.SmallImage == null)
                {
                    smallImage = ImageResources.SessionAddOnSmall;
                }
                else
                {
                    smallImage = Image.FromIImage(SessionAddOn.SmallImage);
                }

                return smallImage;
            }
        }

        public override string[] Keywords => keywords;

        /// <summary>
        /// Removes every "AddOn", parenthesis and space from the pascal-cased add-on name; the base
        /// identifier is used only when no add-on is set.
        /// </summary>
        public override string NameID => SessionAddOn == null ? base.NameID : StringUtils.ToPascalCase(SessionAddOn.Name).Replace("AddOn", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty).Replace(" ", string.Empty);

        public override IOpenedProcessAction[] OpenedProcessActions
        {
            get
            {
                if (SessionAddOn3 == null)
                {
                    return base.OpenedProcessActions;
                }

                var process = SessionAddOn3.OpenedProcessActions;

                // A null list from the add-on becomes an empty array, so callers can iterate
                // without a null check.
                return process == null ? new IOpenedProcessAction[0] : process;
            }
        }

        public override ISessionAction[] SessionActions
        {
            get
            {
                if (SessionAddOn3 == null)
                {
                    return base.SessionActions;
                }

                var process = SessionAddOn3.SessionActions;

                return process == null ? new ISessionAction[0] : process;
            }
        }

        /// <summary>
        /// Returns the ISessionAddOn of the lowest common type version the instance support (aka ISessionAddOn2 or ISessionAddOn3). The returned value could be an AddOnPlaceholder type (ISessionAddOn2 or ISessionAddOn3).
        /// </summary>
        public ISessionAddOn SessionAddOn { get; private set; }

        /// <summary>
        /// Will be null if the passed SessionAddOn instance does not derived from ISessionAddOn2.
        /// </summary>
        public ISessionAddOn2 SessionAddOn2 { get; private set; }

        /// <summary>
        /// Will be null if the passed SessionAddOn instance does not derived from ISessionAddOn3.
        /// </summary>
        public ISessionAddOn3 SessionAddOn3 { get; private set; }

        /// <summary>
        /// Will be null if the passed SessionAddOn instance does not derived from ISessionAddOn4.
        /// </summary>
        public ISessionAddOn4 SessionAddOn4 { get; private set; }

        /// <summary>
        /// Will be null if the passed SessionAddOn instance does not derived from ISessionAddOn5.
        /// </summary>
        public ISessionAddOn5 SessionAddOn5 { get; private set; }

        #endregion

        /// <summary>
        /// -1 signals that no default port is known because the add-on does not implement
        /// ISessionAddOn5; GetHostPort uses the same value.
        /// </summary>
        public override int GetDefaultPort(Connection connection)
        {
            if (SessionAddOn5 == null)
            {
                return -1;
            }

            return SessionAddOn5.GetDefaultPort(connection.AddOn.Properties);
        }

        public override string GetHost(Connection connection)
        {
            return SessionAddOn.GetHost(connection.AddOn.Properties);
        }

        public override string GetHostDomain(Connection connection)
        {
            if (SessionAddOn4 == null)
            {
                return null;
            }

            return SessionAddOn4.GetDomain(connection.AddOn.Properties);
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (SessionAddOn4 == null)
            {
                return null;
            }

            return SessionAddOn4.GetPassword(connection.AddOn.Properties);
        }

        public override int GetHostPort(Connection connection)
        {
            if (SessionAddOn5 == null)
            {
                return -1;
            }

            return SessionAddOn5.GetPort(connection.AddOn.Properties);
        }

        public override string GetHostUserName(Connection connection)
        {
            if (SessionAddOn4 == null)
            {
                return null;
            }

            return SessionAddOn4.GetUserName(connection.AddOn.Properties);
        }

        public override string GetHostWithPort(Connection connection)
        {
            if (SessionAddOn == null)
            {
                return null;
            }

            return SessionAddOn.GetHost(connection.AddOn.Properties);
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            // The add-on reports its own opened connections, and these go with SubType to the
            // shared base helper that builds the OpenedConnection entries.
            return GetOpenedConnectionsFromProcess(SessionAddOn.GetOpenedConnections(), SubType);
        }

        public override void SetHost(Connection connection, string host)
        {
            // The add-on returns the whole updated properties string, which replaces the stored
            // one; the change exists only through this assignment.
            connection.AddOn.Properties = SessionAddOn.SetHost(connection.AddOn.Properties, host);
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            // Domain and user name are written through ISessionAddOn3 but read through
            // ISessionAddOn4, so an add-on with version 3 alone can store them while GetHostDomain
            // and GetHostUserName still return null.
            if (SessionAddOn3 == null)
            {
                return;
            }

            connection.AddOn.Properties = SessionAddOn3.SetDomain(connection.AddOn.Properties, domain);
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            // False tells the caller the password was not stored, either because ISessionAddOn3 is
            // missing or because the add-on itself reports no credential support.
            if (SessionAddOn3 == null || !SessionAddOn3.SupportCredentials)
            {
                return false;
            }

            connection.AddOn.Properties = SessionAddOn3.SetPassword(connection.AddOn.Properties, password);
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (SessionAddOn5 == null)
            {
                return;
            }

            connection.AddOn.Properties = SessionAddOn5.SetPort(connection.AddOn.Properties, port);
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (SessionAddOn3 == null)
            {
                return;
            }

            connection.AddOn.Properties = SessionAddOn3.SetUserName(connection.AddOn.Properties, userName);
        }

        /// <summary>
        /// Uses the same add-on host call as SetHost; any port inside the text is left for the
        /// add-on to interpret, as in GetHostWithPort.
        /// </summary>
        public override void SetHostWithPort(Connection connection, string host)
        {
            if (SessionAddOn == null)
            {
                return;
            }

            connection.AddOn.Properties = SessionAddOn.SetHost(connection.AddOn.Properties, host);
        }

        /// <summary>
        /// Explicit implementation so IAddOnDescriptor callers see the SupportCredentials value
        /// chosen in the constructor.
        /// </summary>
        bool IAddOnDescriptor.SupportCredentials => SupportCredentials;
    }
}
