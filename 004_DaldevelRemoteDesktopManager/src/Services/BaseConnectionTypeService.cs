using System;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Common base of the type services (entries, data entries, groups): the descriptors of one
    /// family, the lookup by type and subtype, and the host values read from an entry. A family
    /// whose entries have no editable host keeps the base setters, which refuse the change.
    /// </summary>
    public abstract class BaseConnectionTypeService<T, D> : IBaseConnectionTypeService<T, D>
        where D : IConnectionTypeDescriptor
    {
        public abstract IConnectionTypeDescriptor[] Descriptors { get; }

        /// <summary>
        /// The managers hand out arrays of the concrete descriptor type, so the cast keeps the
        /// same array.
        /// </summary>
        D[] IBaseConnectionTypeService<T, D>.Descriptors => (D[])(object)Descriptors;

        public abstract string ServiceName { get; }

        public abstract D Find(T connectionType, string connectionSubType);

        public abstract string GetHost(Connection connection);

        public abstract string GetHostDomain(Connection connection, bool resolving = true);

        public virtual string GetHostExtended(Connection connection)
        {
            return GetHost(connection);
        }

        public virtual string GetHostFull(Connection connection)
        {
            return GetHostWithPort(connection);
        }

        public virtual bool GetHostHasPromptForCredentials(Connection connection)
        {
            return false;
        }

        public abstract string GetHostPassword(Connection connection, bool resolving = true);

        public virtual int GetHostPort(Connection connection)
        {
            return 0;
        }

        public abstract string GetHostUserName(Connection connection, bool resolving = true);

        public abstract string GetHostWithPort(Connection connection);

        public virtual string GetTypeName(Connection connection)
        {
            return connection.ConnectionType.ToString();
        }

        public virtual void SetHost(Connection connection, string host)
        {
            throw new NotSupportedException(ServiceName + ".SetHost");
        }

        public virtual void SetHostDomain(Connection connection, string domain)
        {
            throw new NotSupportedException(ServiceName + ".SetHostDomain");
        }

        public virtual void SetHostFull(Connection connection, string host)
        {
            throw new NotSupportedException(ServiceName + ".SetHostFull");
        }

        public virtual bool SetHostPassword(Connection connection, string password)
        {
            throw new NotSupportedException(ServiceName + ".SetHostPassword");
        }

        public virtual bool SetHostPassword(Connection connection, SecureString password)
        {
            throw new NotSupportedException(ServiceName + ".SetHostPassword");
        }

        public virtual void SetHostPort(Connection connection, int port)
        {
            throw new NotSupportedException(ServiceName + ".SetHostPort");
        }

        public virtual void SetHostUserName(Connection connection, string userName)
        {
            throw new NotSupportedException(ServiceName + ".SetHostUserName");
        }

        public virtual void SetHostWithPort(Connection connection, string host)
        {
            throw new NotSupportedException(ServiceName + ".SetHostWithPort");
        }
    }
}
