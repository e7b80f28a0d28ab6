/*
 * Describes the ILO connection type, whose URL, domain, user name and password live in the
 * connection's ILO details. It can open embedded, external or built-in with embedded reconnect.
 * GetHost derives the host from the URL, while SetHost stores its argument as the URL itself.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ILOConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ILOConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_Ilo, ConnectionType.Ilo, SvgNames.HPILo)
        {
            this.SupportEmbedded = true;
            this.SupportExternal = true;
            this.SupportReconnectEmbedded = true;
            this.SupportBuiltIn = true;
            this.SupportConnectionOverrides = true;
            // Host repository support is taken from HostTypeManager rather than fixed.
            this.SupportHostRepository = HostTypeManager.IsRepositorySupported;
        }

        public override string DefaultOS
        {
            get
            {
                // The default OS is the literal text "None".
                return "None";
            }
        }

        public override string[] Keywords
        {
            get
            {
                // A new array is returned on each read.
                return new[] { "HP", "ILO" };
            }
        }

        public override string GetHost(Connection connection)
        {
            Uri uri;
            Uri.TryCreate(connection.ILO.Url, UriKind.Absolute, out uri);
            return uri?.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.ILO.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.ILO.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.ILO.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            return connection.ILO.Url;
        }

        public override void SetHost(Connection connection, string host)
        {
            connection.ILO.Url = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.ILO.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.ILO.Password = password;
            // True is returned after the value is stored.
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.ILO.UserName = userName;
        }
    }
}
