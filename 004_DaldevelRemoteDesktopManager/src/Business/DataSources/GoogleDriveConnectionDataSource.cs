using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Drive.v3;
using Google.Apis.Services;
using DriveFile = Google.Apis.Drive.v3.Data.File;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Entries kept as an XML file (Filename) in the Google Drive of the account validated in
    /// GoogleDriveConnection (its refresh token). Every change reads the file, changes the list and
    /// uploads the whole file again.
    /// </summary>
    [Serializable]
    public class GoogleDriveConnectionDataSource : BaseXmlConnectionDataSource
    {
        // The application's OAuth client, as the embedded Google Drive view names it.
        public const string ClientId = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com";
        public const string ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET";
        private const string XmlMimeType = "text/xml";

        public GoogleDriveConnectionDataSource()
        {
            GoogleDriveConnection = new GoogleDriveConnection();
            Filename = string.Empty;
            Username = string.Empty;
            AutoRefreshInterval = 300;
        }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Online;

        public override DataSourceType DataSourceType => DataSourceType.GoogleDrive;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Personal;

        [XmlIgnore]
        public override bool DefaultSettingsRequired => string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Filename);

        [System.ComponentModel.DefaultValue("")]
        public string Filename { get; set; }

        public GoogleDriveConnection GoogleDriveConnection { get; set; }

        public override bool SupportMasterKey => true;

        public override string SvgName => SvgNames.GoogleDrive;

        public override string TypeName => BusinessResources.ConnectionType_GoogleDrive;

        /// <summary>
        /// The Google account the data source was validated with.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string Username { get; set; }

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            if (dataSource is GoogleDriveConnectionDataSource target)
            {
                target.Filename = Filename;
                target.Username = Username;
                target.GoogleDriveConnection.RefreshToken = GoogleDriveConnection.RefreshToken;
            }
        }

        public override bool DeleteConnection(Connection connection)
        {
            var list = new List<Connection>(GetConnections());
            DoRemove(list, connection);
            return Upload(list);
        }

        public override Connection[] GetConnections()
        {
            using (var service = CreateService())
            {
                var file = FindFile(service);
                if (file == null)
                {
                    return new Connection[0];
                }

                using (var stream = new MemoryStream())
                {
                    var progress = service.Files.Get(file.Id).DownloadWithStatus(stream);
                    if (progress.Exception != null)
                    {
                        throw progress.Exception;
                    }

                    return ReadXml(Encoding.UTF8.GetString(stream.ToArray()));
                }
            }
        }

        public override bool? SaveConnection(Connection connection)
        {
            var list = new List<Connection>(GetConnections());
            if (connection != null)
            {
                DoRemove(list, connection);
                list.Add(connection);
            }

            return Upload(list);
        }

        public override void SetDefaultSettings()
        {
            base.SetDefaultSettings();
            Name = "Google Drive";
            Filename = "connections.xml";
        }

        private DriveService CreateService()
        {
            if (string.IsNullOrEmpty(GoogleDriveConnection.RefreshToken))
            {
                throw new InvalidOperationException(MsgResources.TheAccountNotValidatedYet);
            }

            var flow = new GoogleAuthorizationCodeFlow(new Stubs.GoogleDrive.GoogleSignIn.Initializer
            {
                ClientSecrets = new ClientSecrets { ClientId = ClientId, ClientSecret = ClientSecret },
                Scopes = new[] { DriveService.Scope.Drive }
            });
            var credential = new UserCredential(flow, Username, new TokenResponse { RefreshToken = GoogleDriveConnection.RefreshToken });

            return new DriveService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credential,
                BaseUri = Stubs.GoogleDrive.GoogleDriveService.Uri + "drive/v3/",
                ApplicationName = ApplicationManager.ApplicationName
            });
        }

        private DriveFile FindFile(DriveService service)
        {
            var request = service.Files.List();
            request.Q = $"name = '{Filename.Replace("\\", "\\\\").Replace("'", "\\'")}' and trashed = false and 'root' in parents";
            request.Fields = "files(id, name)";
            return request.Execute().Files.FirstOrDefault();
        }

        /// <summary>
        /// An empty serialization result uploads nothing and leaves the file as it was.
        /// </summary>
        private bool Upload(List<Connection> list)
        {
            string content = WriteXml(list.ToArray());
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            using (var service = CreateService())
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
            {
                var file = FindFile(service);
                var progress = file == null
                    ? service.Files.Create(new DriveFile { Name = Filename, Parents = new[] { "root" } }, stream, XmlMimeType).Upload()
                    : service.Files.Update(new DriveFile(), file.Id, stream, XmlMimeType).Upload();

                if (progress.Exception != null)
                {
                    LogManager.LogSilentError(progress.Exception, true);
                    return false;
                }

                return true;
            }
        }
    }
}
