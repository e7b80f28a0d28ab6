using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The data source cannot be used as it is (schema, offline cache), so the application drops
    /// its connection to it. IsSchemaError: the fault lies in the database itself.
    /// </summary>
    public class DisconnectConnectionException : Exception
    {
        public DisconnectConnectionException(string message, BaseConnectionDataSource dataSource, bool isSchemaError = false)
            : base(message)
        {
            this.DataSource = dataSource;
            this.IsSchemaError = isSchemaError;
        }

        public BaseConnectionDataSource DataSource { get; }

        public bool IsSchemaError { get; }
    }
}
