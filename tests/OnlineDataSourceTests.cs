using System;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The online data sources over their stand-ins in stubs/ (Dropbox, Google Drive, Hub): sign in,
    /// save entries, and read them back through a new data source as after a restart.
    /// </summary>
    [Collection("Gtk")]
    public class OnlineDataSourceTests
    {
        private static Connection NewEntry(string name)
        {
            return new Connection { ID = Guid.NewGuid(), Name = name, ConnectionType = ConnectionType.SSHShell };
        }

        [Fact]
        public void DropboxSignInKeepsEntriesInTheAccountFile() => TestProgram.Invoke(() =>
        {
            var token = DropBoxManager.GetAccessToken();
            var fileName = Guid.NewGuid().ToString("N") + ".xml";
            var dataSource = new DropBoxConnectionDataSource { Mode = DropboxMode.Personal, UserToken = token, FileName = fileName, PromptForMasterKeyPassword = false };
            // As the program saves: into the data source that is open, through its own folder.
            var previous = ConnectionManager.DataSource;
            ConnectionManager.DataSource = dataSource;
            try
            {
                Assert.True(dataSource.SaveConnection(NewEntry("one")));
                Assert.True(dataSource.SaveConnection(NewEntry("two")));
            }
            finally
            {
                ConnectionManager.DataSource = previous;
            }

            var names = new DropBoxConnectionDataSource { Mode = DropboxMode.Personal, UserToken = token, FileName = fileName, PromptForMasterKeyPassword = false }.GetConnections().Select(c => c.Name).ToArray();
            Assert.Contains("one", names);
            Assert.Contains("two", names);
            Assert.False(DropBoxConnectionDataSource.ValidateAccessToken("not-a-token"));
        });

        [Fact]
        public void DropboxAccountModeIsKeptWhenTheSettingsAreReadAgain()
        {
            // A new data source keeps its file in the account; the options, read again after a
            // restart, still point there rather than at a local folder.
            var saved = SerializationManager.SaveObjectToString(new DropBoxConnectionDataSource { FileName = "connections.xml" });
            Assert.Equal(DropboxMode.Online, SerializationManager.LoadObjectFromString<DropBoxConnectionDataSource>(saved, false).Mode);
        }

        [Fact]
        public void GoogleDriveSignInKeepsEntriesInTheDriveFile() => TestProgram.Invoke(() =>
        {
            var (refreshToken, authenticated) = GoogleDriveManager.DoGoogleDriveAuthentication();
            Assert.True(authenticated);
            var fileName = Guid.NewGuid().ToString("N") + ".xml";
            var dataSource = new GoogleDriveConnectionDataSource { Filename = fileName, PromptForMasterKeyPassword = false };
            dataSource.GoogleDriveConnection.RefreshToken = refreshToken;
            Assert.True(dataSource.SaveConnection(NewEntry("one")));
            Assert.True(dataSource.SaveConnection(NewEntry("two")));

            var again = new GoogleDriveConnectionDataSource { Filename = fileName, PromptForMasterKeyPassword = false };
            again.GoogleDriveConnection.RefreshToken = refreshToken;
            var names = again.GetConnections().Select(c => c.Name).ToArray();
            Assert.Contains("one", names);
            Assert.Contains("two", names);
            again.GoogleDriveConnection.RefreshToken = "not-a-token";
            Assert.ThrowsAny<Exception>(() => again.GetConnections());
        });
    }
}
