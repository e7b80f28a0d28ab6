using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The data sources: SQLite and XML files, MySQL/MariaDB against the server that .ci/run
    /// starts (MYSQL_HOST, MYSQL_PORT, MYSQL_USER, MYSQL_PASSWORD), SQL Server's creation script.
    /// </summary>
    [Collection("Gtk")]
    public class DataSourceTests
    {
        private static readonly string home = Path.Combine(Path.GetTempPath(), "datasourcetests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// As the client starts, in a new HOME: its services, then translations and options.
        /// </summary>
        static DataSourceTests()
        {
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Daldevel.RemoteDesktopManager.Services.Application.Initialise();
            Daldevel.RemoteDesktopManager.ServiceInitializer.Initialize();
            Daldevel.RemoteDesktopManager.Services.Application.PushClient(new Client.LinuxClient());
            Daldevel.RemoteDesktopManager.Kernel.Kernel.ApplicationService.InitializePhaseOne(new string[0]);
        }

        private static Connection NewEntry(string name)
        {
            return new Connection { ID = Guid.NewGuid(), Name = name, ConnectionType = ConnectionType.SSHShell };
        }

        private static MySQLConnectionDataSource NewMySQL(string database, string password = null)
        {
            return new MariaDBConnectionDataSource
            {
                Host = Environment.GetEnvironmentVariable("MYSQL_HOST") ?? "127.0.0.1",
                Port = int.Parse(Environment.GetEnvironmentVariable("MYSQL_PORT") ?? "3306"),
                User = Environment.GetEnvironmentVariable("MYSQL_USER"),
                Password = password ?? Environment.GetEnvironmentVariable("MYSQL_PASSWORD"),
                Database = database
            };
        }

        [Fact]
        public void MySQLSchemaIsCreatedAndEntriesAreReadBack()
        {
            var database = "rdm" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var server = NewMySQL(string.Empty);
            Assert.Equal(string.Empty, server.TestConnection());

            // As the data source view creates a schema: the database, then the creation script in it.
            MySQLHelper.CreateSchema(database, server.MySqlConnectionString);
            var dataSource = NewMySQL(database);
            MySQLHelper.ExecuteNonQuery(dataSource.Upgrader.DBScriptInit, dataSource.MySqlConnectionString);
            Assert.Equal(string.Empty, MySQLHelper.TestSchemaConnection(dataSource));
            Assert.True(dataSource.Upgrader.Upgrade(true));

            dataSource.SaveConnection(NewEntry("first"));
            dataSource.SaveConnection(NewEntry("second"));

            var names = NewMySQL(database).GetConnections().Select(c => c.Name).ToArray();
            Assert.Contains("first", names);
            Assert.Contains("second", names);
        }

        [Fact]
        public void MySQLWrongPasswordIsReported()
        {
            Assert.Contains("Access denied", NewMySQL(string.Empty, "wrong-password").TestConnection());
        }
    }
}
