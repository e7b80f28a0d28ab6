/*
 * Connects the application to a Wayk Den server as a connection data source. Reads, saves and
 * deletes go through WaykDataSourceManager, keyed by this source's ID, and reads first call Login
 * when IsLogged is false. API failures go to HandleApiException, which logs off on an HTTP 401
 * response and otherwise shows the error message. Login and Logoff delegate to a lazily created
 * WaykWebAuthentication bound to this instance.
 */
using System;
using System.Linq;
using System.Net;
using Daldevel.RemoteDesktopManager.Business.DataSources.Wayk;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.WaykDen;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable]
    public class WaykConnectionDataSource : BaseConnectionDataSource, IWaykApiExceptionHandler
    {
        /// <summary>
        /// Backing field for WebAuthentication, created on first access.
        /// </summary>
        private WaykWebAuthentication webAuthentication;

        public WaykConnectionDataSource()
        {
            // The refresh interval defaults to 600, and ShouldSerializeAutoRefreshInterval writes
            // it only when it differs, so both 600 values must stay the same.
            AutoRefreshInterval = 600;
        }

        public override bool AllowCustomImageDefaultValue => false;

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.WaykDen;

        public override DataSourceType DataSourceType => DataSourceType.Wayk;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Connection;

        public override bool IsAdvancedDataSource => true;

        public override bool IsReadOnly => false;

        public override bool SupportBackup => false;

        public override bool SupportDataSourceInfoHtml => true;

        public override bool SupportLogOff => true;

        public override bool SupportMasterKey => true;

        public override bool SupportOfflineMode => false;

        public override bool SupportReports => false;

        public override string SvgName => SvgNames.WaykDen;

        public override string TypeName => BusinessResources.DataSourceType_Wayk;

        public string UserName { get; set; }

        public string WaykHost { get; set; }

        /// <summary>
        /// Excluded from XML serialization, so the authentication object is not written out with
        /// the data source.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public WaykWebAuthentication WebAuthentication => this.webAuthentication ??
                                                          (this.webAuthentication = new WaykWebAuthentication(this));

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            // After the base copy, this copies the Wayk fields onto the target; a target of
            // another type gets only the base fields.
            if (!(dataSource is WaykConnectionDataSource waykDataSource))
                return;

            waykDataSource.UserName = UserName;
            waykDataSource.WaykHost = WaykHost;
            waykDataSource.AlwaysAskForPassword = AlwaysAskForPassword;
        }

        public override void ClearCredentials()
        {
            base.ClearCredentials();
            // Only the user name is cleared here, and WaykHost is kept.
            UserName = string.Empty;
        }

        public override bool DeleteConnection(Connection connection)
        {
            // Only Wayk-type connections can be deleted through this source; any other type shows
            // an error and returns false without calling WaykDataSourceManager.
            if (connection.ConnectionType != ConnectionType.Wayk)
            {
                UIManager.ShowErrorMessage(MsgResources.TheWaykDenDataSourceDoesNotSupportThatOperationOnThisConnectionType);
                return false;
            }

            try
            {
                return WaykDataSourceManager.DeleteConnection(ID, connection.ID);
            }
            catch (WaykDenException e)
            {
                HandleApiException(e);
                return false;
            }
        }

        public override Connection[] GetConnections()
        {
            if (!IsLogged)
            {
                Login();
            }

            try
            {
                ProfileManager.LogDebug("Wayk Data Source - Getting connections", ProfilerLevel.FullDebug);
                // A WaykDenException makes this return null, not an empty array, so callers must
                // handle null.
                return WaykDataSourceManager.GetConnections(ID);
            }
            catch (WaykDenException e)
            {
                HandleApiException(e);
                return null;
            }
        }

        public override DataSourceSettings GetDataSourceSettings()
        {
            if (!IsLogged)
            {
                Login();
            }

            // Settings start from the base and are then restricted: offline mode, drag and drop,
            // adding entries, templates, shortcuts and virtual groups are turned off, while
            // sub-connections stay allowed.
            var settings = base.GetDataSourceSettings();

            settings.AllowOfflineMode = false;

            settings.DisableDragAndDrop = true;
            settings.AddEntryMode = AddEntryMode.DisableAll;
            settings.AllowLocalTemplates = false;
            settings.AllowSharedTemplates = false;
            settings.AllowSubConnection = DefaultBoolean.True;
            settings.AllowShortcuts = false;

            settings.AllowVirtualGroups = false;

            // Gathers the type IDs from the descriptors of seven type managers into ExcludedTypes.
            settings.ExcludedTypes = ConnectionTypeManager.Descriptors.Select(d => d.TypeID)
                .Concat(ContactTypeManager.Descriptors.Select(d => d.TypeID))
                .Concat(DataEntryConnectionTypeManager.Descriptors.Select(d => d.TypeID))
                .Concat(DocumentTypeManager.Descriptors.Select(d => d.TypeID))
                .Concat(SessionToolTypeManager.Descriptors.Select(d => d.TypeID))
                .Concat(SyncTypeManager.Descriptors.Select(d => d.TypeID))
                .Concat(VPNManager.Descriptors.Select(d => d.TypeID)).ToArray();

            return settings;
        }

        public void HandleApiException(WaykDenException e)
        {
            // A 401 Unauthorized response logs off with resetCredentials set to false, so stored
            // credentials are kept for the next Login; any other error is shown to the user.
            if (e is WaykDenResponseException && ((WaykDenResponseException)e).StatusCode == HttpStatusCode.Unauthorized)
            {
                Logoff(false);
            }
            else
            {
                UIManager.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, e.Message));
            }
        }

        public override bool HandleLoadError(Exception ex)
        {
            LogManager.LogError(ex);
            UIManager.ShowErrorMessage(MsgResources.UnableToLoadTheWaykDenDataSourceItMayNotBeSupported);

            // Returns true after logging the exception and showing the message.
            return true;
        }

        public override void Login()
        {
            if (IsLogged)
            {
                return;
            }

            // Skips authentication when already logged in; otherwise WebAuthentication performs
            // the login.
            WebAuthentication.Login();
        }

        public override void Logoff(bool resetCredentials = true)
        {
            // The base logoff runs first with the caller's flag, and then the web session is
            // ended.
            base.Logoff(resetCredentials);
            WebAuthentication.Logoff();
        }

        public override bool? SaveConnection(Connection connection)
        {
            ProfileManager.LogDebug("Wayk Data Source - Saving connection " + connection.Name,
                ProfilerLevel.FullDebug);
            try
            {
                // Validation runs before the save; on failure, the returned message is shown and
                // false is returned without saving.
                if (!WaykDataSourceManager.ValidateConnection(ID, connection, out var message))
                {
                    UIManager.ShowErrorMessage(message);
                    return false;
                }

                return WaykDataSourceManager.SaveConnection(ID, connection);
            }
            catch (WaykDenException e)
            {
                HandleApiException(e);

                return false;
            }
        }

        public override bool ShouldSerializeAutoRefreshInterval()
        {
            return AutoRefreshInterval != 600;
        }

        public bool TestConnection(out string message)
        {
            try
            {
                // Login can fail without throwing, so IsLogged is checked afterwards; any
                // exception, not only WaykDenException, also gives ConnectionFailed.
                Login();
                if (IsLogged)
                {
                    message = MsgResources.ConnectionSuccessful;
                    return true;
                }

                message = MsgResources.ConnectionFailed;
                return false;
            }
            catch // Just catch any exception so the app doesn't crash
            {
                message = MsgResources.ConnectionFailed;
                return false;
            }
        }

        private static string Key() { return @"{FC385DDB-187C-44EE-9923-CBE975DB2D35}"; }
    }
}
