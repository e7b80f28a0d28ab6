namespace Daldevel.RemoteDesktopManager.Managers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Security;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using AddOn.Controls;
    using Business;
    using Business.DataSources;
    using Business.Entities;
    using Core;
    using Kernel;
    using Kernel.Types;
    using Properties;
    using RDMOProxy;
    using Utils;
    
    /// <summary>
    /// All members are static, so the login flag, the cached client and the stored password are
    /// shared by every window and thread that uses this class.
    /// </summary>
    public static class RDMOManager
    {
        /// <summary>
        /// Holds the key that GetBackupKey returns; ProtectBackup and UnProtectBackup both read it,
        /// so both sides of a backup always use the same value.
        /// </summary>
        private static class Constant
        {
            public const string GeneratedKey = "BACKUP_KEY_PLACEHOLDER";
        }
        
        public static bool DisableGoOfflineFromLucidLogin = false;
        
        /// <summary>
        /// Result of the last Login attempt; on success it is handed to WebProxy.PersistHeader.
        /// </summary>
        private static RDMOLoginEntity loginInfo;
        /// <summary>
        /// Read by LoggedPassword and cleared only by Logout(true).
        /// </summary>
        private static SecureString previousPassword;
        /// <summary>
        /// Backing field for WebProxy; Logout uses this field directly instead of the property.
        /// </summary>
        private static IRDMOClient webProxy;
        
        /// <summary>
        /// Set only by Login and Logout in this class, but the setter is public, so outside code
        /// can change it without contacting the server.
        /// </summary>
        public static bool IsLogged { get; set; }
        
        public static string LoggedPassword
        {
            // Returns null whenever IsLogged is false, even if a password is still stored.
            get { return IsLogged ? StringUtils.FromSecureString(previousPassword) : null; }
        }
        
        public static string LoggedUserName
        {
            // Returns the user name from options while logged in; GetEmailInfo uses it to fill and
            // lock the email field.
            get { return IsLogged ? OptionManager.Options.RDMOUserName : null; }
        }
        
        public static string Server
        {
            // Read on every access, so a change to the configured URL shows up here at once;
            // CloudManagerWrapper passes it to the client.
            get { return OptionManager.Options.RDMOUrl; }
        }
        
        public static IRDMOClient WebProxy
        {
            // The client is built once, from the user name in options at that moment; later
            // changes to RDMOUserName do not rebuild it, and Logout only resets it.
            get
            {
                if (webProxy == null)
                {
                    webProxy = CloudManager.CreateWebClient(new CloudManagerWrapper(), OptionManager.Options.RDMOUserName);
                }
                return webProxy;
            }
        }

        private static string EditionLabel
        {
            // Empty for the free edition, otherwise the edition label with one trailing space, so
            // a label "X" becomes "X "; some callers Trim it and GetProductInfo appends it as is.
            get
            {
                var result = string.Empty;
                if (!RegistrationManager.IsFreeEdition)
                {
                    result = RegistrationManager.CurrentEditionLabel + " ";
                }
                return result;
            }
        }

        public static RDMOSaveResult AddCustomInstaller(RDMOCustomInstaller customInstaller, byte[] data)
        {
            // Same shape as the other wrappers: log in if needed, block on the task's Result, then
            // map the reply; a failed login returns Error without calling the server.
            return EnsureLogged(false) ? WebProxy.AddCustomInstaller(customInstaller, data).Result.ToRDMO() : RDMOSaveResult.Error;
        }
        
        /// <summary>
        /// The free edition only triggers the license download; paid editions pick one online
        /// serial and apply it locally.
        /// </summary>
        public static bool ApplyUserLicense()
        {
            if (RegistrationManager.IsFreeEdition)
            {
                return ApplyFreeEditionLicense();
            }
            
            try
            {
                if (EnsureLogged(false) == false)
                {
                    return false;
                }
                
                // EnsureLogged inside GetUserLicenses does nothing extra here, because the check
                // above has already logged in.
                var userLicenses = GetUserLicenses();

                RDMOUserLicense bestUserLicense = null;
                
                // Keeps only licenses whose type matches the running application and picks the one
                // that expires latest; when two expire at the same time, the first one seen stays
                // selected because the comparison is strict.
                foreach (var userLicense in userLicenses)
                {
                    // Does this license applies to current application
                    if (userLicense.LicenseType == ApplicationManager.Descriptor.UserLicenseType)
                    {
                        // Select the best applicable license 
                        if (bestUserLicense == null)
                        {
                            bestUserLicense = userLicense;
                        }
                        else if (userLicense.LicenseExpiration > bestUserLicense.LicenseExpiration) 
                        {
                            bestUserLicense = userLicense;
                        }
                    }
                }
                
                // The chosen serial must also pass local validation; a missing match or a rejected
                // serial both lead to the same error message below.
                if (bestUserLicense != null && RegistrationManager.IsValidLicense(bestUserLicense.LicenseSerial))
                {
                    // The token is changed and then assigned back through the Options property, so
                    // the setter receives the new name; if the token type is a struct, editing
                    // only the local copy would change nothing.
                    var token = OptionManager.Options.LocalLicenseToken;
                    token.Name = bestUserLicense.LicenseName;
                    OptionManager.Options.LocalLicenseToken = token;
                    RegistrationManager.Serial = bestUserLicense.LicenseSerial;
                    UIService.ShowMessage(string.Format(MsgResources.YourXSerialNumberIsNowApplied, ApplicationManager.ApplicationName));
                    return true;
                }
                
                UIService.ShowErrorMessage(MsgResources.UnableToFindAValidSerialInTheOnlineSerialVault);
            }
            catch (Exception ex)
            {
                // Any failure during lookup or apply is logged at debug level only, and the method
                // returns false without showing a message.
                LogManager.LogDebug(ex);
            }
            
            return false;
        }
        
        /// <summary>
        /// Returns Error when login fails and NoResult when the data source has no online backup
        /// name, so callers can tell "not set up" from "failed".
        /// </summary>
        public static RDMOSaveBackupResult Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup)
        {
            if (!EnsureLogged(false))
            {
                return RDMOSaveBackupResult.Error;
            }
            
            if (string.IsNullOrEmpty(dataSource.OnlineBackupDataSourceName))
            {
                return RDMOSaveBackupResult.NoResult;
            }
            
            using (var inputStream = new MemoryStream(Encoding.UTF8.GetBytes(connections)))                 // Original stream
            {
                using (var stream = ProtectBackup(inputStream))                                             // Compressed stream
                {
                    var backupInfo = new RDMOSaveBackupInfo();
                    backupInfo.DataSourceName = dataSource.OnlineBackupDataSourceName;
                    backupInfo.MachineName = EnvironmentUtils.MachineName;
                    backupInfo.UserName = EnvironmentUtils.UserName;
                    backupInfo.EntryCount = entryCount;
                    backupInfo.ItemCount = itemCount;
                    backupInfo.ManualBackup = manualBackup;
                    // New backups always start unstarred; StarBackupHistory changes this later.
                    backupInfo.Star = false;
                    return WebProxy.SaveBackupHistory(backupInfo, StreamUtils.ToArray(stream));
                }
            }
        }
        
        public static string BuildSendMessage(string message)
        {
            // The user text is HTML-escaped and wrapped in pre tags with surrounding newlines, so
            // its line breaks survive in the HTML message body.
            message = string.Format("<pre>{0}{1}{0}</pre>", Environment.NewLine, StringUtils.StringToHtml(message));
            var text = string.Empty;
            var dataSource = ConnectionManager.DataSource;
            if (dataSource != null)
            {
                text = "Data source type: " + dataSource.DataSourceType + Environment.NewLine;
            }
            
            // The architecture line appears only when the running architecture is known; culture
            // and OS are always added, and the data source line only when one is open.
            text = text
                + (string.IsNullOrEmpty(SystemManager.RunningArchitectureBit) ? string.Empty : "Running architecture: " + SystemManager.RunningArchitectureBit + Environment.NewLine)
                + "Culture: " + System.Windows.Forms.Application.CurrentCulture.Name + Environment.NewLine
                + "OS: " + SystemService.OSInfo;

            if (!string.IsNullOrEmpty(message))
            {
                // Appends a blank line, a row of equals signs and another blank line before the
                // message, so environment details and user text stay visually apart.
                text = string.Format("{0}{1}{1}==============================================={1}{1}{2}", text, Environment.NewLine, message);
            }
            
            return text;
        }
        
        public static RDMODeleteResult DeleteBackup(string dataSourceName)
        {
            // Login failure gives Error without contacting the server; otherwise the call blocks
            // on the task and maps the server's delete result.
            return EnsureLogged(false) ? WebProxy.DeleteBackup(dataSourceName).Result.ToRDMODeleteResult() : RDMODeleteResult.Error;
        }
        
        public static RDMODeleteResult DeleteBackupHistory(string dataSourceName, int selectedId)
        {
            return EnsureLogged(false) ? WebProxy.DeleteBackupHistory(dataSourceName, selectedId).Result.ToRDMODeleteResult() : RDMODeleteResult.Error;
        }
        
        public static RDMODeleteResult DeleteCustomInstaller(string customInstallerID)
        {
            return EnsureLogged(false) ? WebProxy.DeleteCustomInstaller(customInstallerID).Result.ToRDMODeleteResult() : RDMODeleteResult.Error;
        }

        /// <summary>
        /// Attachment names are fixed: data source details as Information.html and the diagnostic
        /// report as Diagnostics.txt; an empty export or report adds nothing.
        /// </summary>
        public static List<RDMOEmailAttachment> GenerateTicketAttachments(bool generateDataSource, bool generateDiagnostic)
        {
            var emailAttachmentList = new List<RDMOEmailAttachment>();
            
            try
            {
                if (generateDataSource == true)
                {
                    var info = DataSourceInformationManager.Export(ConnectionManager.DataSource);
                    
                    if (string.IsNullOrEmpty(info) == false)
                    {
                        var bytes = StringUtils.ToBytes(info);
                        emailAttachmentList.Add(new RDMOEmailAttachment { Name = "Information.html", Bytes = bytes });
                    }
                }
                
                if (generateDiagnostic)
                {
                    var diagnostic = DiagnosticService.CreateDiagnosticReport();
                    
                    if (string.IsNullOrEmpty(diagnostic) == false)
                    {
                        var bytes = StringUtils.ToBytes(diagnostic);
                        emailAttachmentList.Add(new RDMOEmailAttachment { Name = "Diagnostics.txt", Bytes = bytes });
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
            
            return emailAttachmentList;
        }
        
        public static AccountInfoEntity GetAccountInfo()
        {
            // Unlike the other service calls this does not call EnsureLogged, so it runs in
            // whatever login state the client is in.
            return WebProxy.GetAccountInfo();
        }
        
        public static string[] GetBackupDataSources()
        {
            // Returns null on login failure, while GetBackupHistory returns an empty array;
            // callers of this method must check for null.
            return EnsureLogged(false) ? WebProxy.GetBackupDataSources() : null;
        }
        
        public static RDMOBackupHistory[] GetBackupHistory(string dataSourceName)
        {
            return EnsureLogged(false) ? WebProxy.GetBackupHistory(dataSourceName) : new RDMOBackupHistory[0];
        }
        
        public static RDMOCustomInstaller[] GetCustomInstallers()
        {
            return EnsureLogged(false) ? WebProxy.GetCustomInstallers() : null;
        }
        
        public static RDMOCustomInstallerTemplate[] GetCustomInstallerTemplates()
        {
            return EnsureLogged(false) ? WebProxy.GetCustomInstallerTemplates() : new RDMOCustomInstallerTemplate[0];
        }
        
        public static RDMOUserLicense[] GetUserLicenses()
        {
            return EnsureLogged(false) ? WebProxy.GetUserLicenses() : new RDMOUserLicense[0];
        }
        
        /// <summary>
        /// Does nothing more when already logged in; otherwise it asks the client to log in, shows
        /// any server messages, and sets IsLogged from the result.
        /// </summary>
        public static bool Login(bool forcePromptLucid, bool isFirstLogin)
        {
            if (IsLogged)
            {
                return true;
            }
            
            loginInfo = GetLoginInfo(forcePromptLucid, isFirstLogin);
            
            // Server messages are shown before the result is checked, so expiry notices appear
            // even when the login itself fails.
            ProcessMessages(loginInfo);
            
            var loginResult = default(RDMOLoginResult);
            
            if (loginInfo != null)
            {
                // A reply with no Result becomes the enum's default value, and only an exact
                // Success sets IsLogged.
                loginResult = loginInfo.Result.GetValueOrDefault();
            }
            
            if (loginResult == RDMOLoginResult.Success)
            {
                IsLogged = true;
                // Keeps the successful login data in the client so later calls in the session
                // reuse it.
                WebProxy.PersistHeader(loginInfo);
                return true;
            }
            
            IsLogged = false;
            LogManager.LogDebug("error: RDMOManager.Login");
            return false;
        }
        
        public static void Logout(bool reset)
        {
            // The server is contacted only when a session is active; the same client object is
            // kept and reset, so WebProxy returns that instance afterwards.
            if (IsLogged)
            {
                IsLogged = false;
                webProxy.Logout();
                webProxy.ResetWebClient();
            }
            
            if (reset)
            {
                // Only a reset clears the stored password; a plain logout keeps it.
                previousPassword = null;
            }
        }
        
        /// <summary>
        /// Holding Control skips the dialog; otherwise the support dialog collects contact details
        /// and attachments, and Cancel returns false.
        /// </summary>
        public static bool OpenTicket(string subject)
        {
            var withInfo = !IsControlDown();
            
            EmailInfo emailInfo = null;
            List<RDMOEmailAttachment> emailAttachmentList;
            
            if (withInfo)
            {
                // show email info
                emailInfo = GetEmailInfo();
                
                // show support message view
                if (!OpenTicket(ref emailInfo, out emailAttachmentList))
                {
                    return false;
                }
            }
            else
            {
                emailAttachmentList = GenerateTicketAttachments(true, true);
            }
            
            using (new WaitCursor())
            {
                if (emailInfo == null)
                {
                    return false;
                }
                
                var application = ApplicationManager.ApplicationName;
                // For this descriptor type the subject starts with a fixed short code instead of
                // the full application name.
                if (ApplicationManager.Descriptor is RemoteDesktopManagerDescriptor)
                {
                    application = "RDM";
                }
                
                // The caller's subject sits between the application name and the dialog subject:
                // subject "Bug" and dialog subject "Crash" give "<app> Bug - Crash".
                subject = application + " " + subject + " - " + emailInfo.Subject;
                WebProxy.SendSupportMessage(emailInfo.CompanyName, emailInfo.Email, subject, emailInfo.Message, string.Empty, string.Empty, emailAttachmentList);
            }
            
            return true;
        }
        
        /// <summary>
        /// Accepts a null entity or a null message list and then shows nothing.
        /// </summary>
        public static void ProcessMessages(RDMOLoginEntity rdmoLoginInfo)
        {
            if (rdmoLoginInfo == null || rdmoLoginInfo.Messages == null)
            {
                return;
            }
            
            foreach (var message in rdmoLoginInfo.Messages)
            {
                // Expiry and trial codes are checked first, so they use the subscription dialog
                // whatever their priority; other high-priority messages show as errors and the
                // rest as plain messages.
                if (message.Code == RDMOMessageCode.ExpiredSubscription
                    || message.Code == RDMOMessageCode.ExpiredTrial
                    || message.Code == RDMOMessageCode.SubscriptionExpiringSoon)
                {
                    UIService.ShowRDMOExpiredSubscriptionMessage(message.Message);
                }
                else if (message.Priority == RDMOMessagePriority.HighPriority)
                {
                    UIService.ShowErrorMessage(message.Message);
                }
                else
                {
                    UIService.ShowRDMOMessage(message.Message);
                }
            }
        }
        
        public static Connection[] Restore(string dataSourceName, int historyId)
        {
            return EnsureLogged(false)
                ? SerializationManager.LoadObjectFromBytes(UnProtectBackup(WebProxy.RestoreBackupHistory(dataSourceName, historyId)), typeof(Connection[])) as Connection[]
                : null;
        }
        
        public static RDMOSaveBackupResult SaveBackupHistoryNote(string dataSourceName, int selectedId, string note)
        {
            // Login failure here returns NoResult, while Backup returns Error in the same case.
            return EnsureLogged(false) ? WebProxy.SaveBackupHistoryNote(dataSourceName, selectedId, note) : RDMOSaveBackupResult.NoResult;
        }
        
        public static RDMOSaveResult SaveUserLicense(RDMOUserLicense rdmoUserLicense)
        {
            return EnsureLogged(false) ? WebProxy.SaveUserLicense(rdmoUserLicense).Result.ToRDMO() : RDMOSaveResult.Error;
        }
        
        /// <summary>
        /// Returns false when the user cancels the dialog; otherwise it sends the user's note, a
        /// generated error report and a product summary.
        /// </summary>
        public static bool SendErrorMessage(string content, string xml)
        {
            var emailInfo = GetEmailInfo();
            
            if (!ShowSendError(ref emailInfo))
            {
                return false;
            }
            
            // Whether diagnostics go into the report follows the ErrorIncludeDiagnostic option,
            // not the dialog.
            var message = ErrorManager.GetErrorReportContent(content, OptionManager.Options.ErrorIncludeDiagnostic, xml);

            var architecture = SystemManager.RunningArchitectureBit;
            // An unknown architecture is reported as " 32-bit"; a known value such as "64-bit"
            // becomes " 64-bit", with the leading space used to join it to the version text.
            if (string.IsNullOrEmpty(architecture))
            {
                architecture = " 32-bit";
            }
            else
            {
                architecture = " " + architecture;
            }

            var trial = string.Empty;
            if (RegistrationManager.IsTrial)
            {
                // The two leading spaces separate the trial marker from the architecture text in
                // the product summary.
                trial = "  (TRIAL)";
            }

            var productInformation = GetProductInfo(architecture, trial);
            WebProxy.SendErrorMessage(emailInfo.CompanyName, emailInfo.Email, emailInfo.Message, message, productInformation);
            
            return true;
        }
        
        /// <summary>
        /// Sends the serial and email as a GET query to the staging or production CRM host, chosen
        /// by an option, and maps the exact response text to a result.
        /// </summary>
        public static ValidateLicenseOnlineResult SendRegistrationEnterprise(string serial, string email)
        {
            try
            {
                // Today's local date, in four-digit year, month and day form, is the value of the
                // "rdment" parameter.
                var currentDate = DateTime.Now.ToString("yyyy-MM-dd");
                var regparameter = "rdment";
                var serialParam = "rdmentserial";
                // The profile fields are sent empty; only the email and serial are escaped,
                // because they come from the user.
                var url = string.Format("{0}/RegisterSerial.ashx?{1}={2}&email={3}&companyname={4}&firstname={5}&lastname={6}&address={7}&countrycode={8}&countryname={9}&{10}={11}&UUID={12}",
                    OptionManager.Options.RedirectCrmToStaging ? "https://crm.daldevel.xyz" : "https://crm.daldevel.net",
                    regparameter, currentDate,
                    EscapeDataString(email),
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    serialParam,
                    EscapeDataString(serial),
                    OptionManager.OptionExtension.UUID);
                var request = (HttpWebRequest)WebRequest.Create(url);
                // KeepAlive is off, so the connection closes after this one request.
                request.KeepAlive = false;

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (var sr = new StreamReader(stream))
                            {
                                var result = sr.ReadToEnd();
                                // The text must match exactly, including the exclamation mark; any
                                // other text, or a null stream, falls through to Error.
                                switch (result)
                                {
                                    case "OK!":
                                        {
                                            // Only an "OK!" reply marks the install UUID as
                                            // registered on this path.
                                            OptionManager.OptionExtension.UUIDRegistered = true;
                                            return ValidateLicenseOnlineResult.Ok;
                                        }
                                    case "BlackListed!":
                                        {
                                            return ValidateLicenseOnlineResult.Snitched;
                                        }
                                    case "InvalidEmail!":
                                        {
                                            return ValidateLicenseOnlineResult.InvalidEmail;
                                        }
                                }
                            }
                        }
                        return ValidateLicenseOnlineResult.Error;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during the request is logged and reported as Ok.
                LogManager.LogDebug(ex);
                return ValidateLicenseOnlineResult.Ok;
            }
        }
        
        /// <summary>
        /// Posts the free-edition registration through Execute; the profile fields are sent empty.
        /// </summary>
        public static void SendRegistrationStandard(string email)
        {
            try
            {
                var currentDate = DateTime.Now.ToString("yyyy-MM-dd");
                var regparameter = "rdmfree";

                var url = string.Format("{0}/RegisterStandard.ashx?{1}={2}&email={3}&companyname={4}&firstname={5}&lastname={6}&address={7}&CompanySize={8}&Market={9}&countrycode={10}&countryname={11}&uuid={12}",
                    OptionManager.Options.RedirectCrmToStaging ? "https://crm.daldevel.xyz" : "https://crm.daldevel.net",
                    regparameter,
                    currentDate,
                    EscapeDataString(email),
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    OptionManager.OptionExtension.UUID);

                // Execute catches its own request errors and returns false, so a failed request is
                // logged silently and the UUID below is still marked registered.
                var result = Execute(url);

                if (result == false)
                {
                    LogManager.LogSilentError(MsgResources.UnableToRegisterStandardEdition);
                }
                OptionManager.OptionExtension.UUIDRegistered = true;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }
        
        /// <summary>
        /// Sends only the date and UUID; the response body is read and discarded.
        /// </summary>
        public static void SendRegistrationTrial()
        {
            try
            {
                var currentDate = DateTime.Now.ToString("yyyy-MM-dd");
                var regparameter = "rdmtrial";

                var request = (HttpWebRequest)WebRequest.Create((OptionManager.Options.RedirectCrmToStaging ? "https://crm.daldevel.xyz" : "https://crm.daldevel.net") + "/RegisterTrial.ashx?"
                                                                + regparameter + "=" + currentDate
                                                                + "&UUID=" + OptionManager.OptionExtension.UUID);
                request.KeepAlive = false;

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (var sr = new StreamReader(stream))
                            {
                                sr.ReadToEnd();
                            }
                        }
                        
                        // Both the success path and the catch block mark the UUID as registered,
                        // so this runs at most once per install even if the request fails.
                        OptionManager.OptionExtension.UUIDRegistered = true;
                    }
                }
            }
            catch (Exception ex)
            {
                OptionManager.OptionExtension.UUIDRegistered = true;
                LogManager.LogDebug(ex);
            }
        }
        
        /// <summary>
        /// Control copies the formatted XML to the clipboard and returns false without sending;
        /// Shift removes one collation element first; otherwise a dialog collects contact details
        /// before sending.
        /// </summary>
        public static bool SendSchemaMessage(string xml, string body = null)
        {
            var withInfo = !IsControlDown();

            if (IsShiftDown())
            {
                // Only this exact element text is removed; any other collation value or spacing
                // stays in the XML.
                xml = xml.Replace("<Collation>Latin1_General_CI_AS</Collation>", string.Empty);
            }

            // show email info
            EmailInfo emailInfo = null;
            
            if (withInfo)
            {
                emailInfo = GetEmailInfo();
                if (!ShowSendSchema(ref emailInfo, body))
                {
                    return false;
                }
            }
            
            using (new WaitCursor())
            {
                var generatedMessage = xml;
                
                try
                {
                    // Parsing and re-serializing indents the XML; if it does not parse, the raw
                    // text is used.
                    generatedMessage = XDocument.Parse(xml).ToString();
                }
                catch
                {
                }
                
                if (!withInfo)
                {
                    ClipboardManager.SetText(generatedMessage);
                    return false;
                }
                
                generatedMessage = string.Format("<pre>{0}{1}{0}</pre>", Environment.NewLine, StringUtils.StringToHtml(generatedMessage));
                
                var architecture = SystemManager.RunningArchitectureBit;
                if (!string.IsNullOrEmpty(architecture))
                {
                    architecture = " " + architecture;
                }
                
                // Two-line product text: name and trimmed edition label, then "Version: " with the
                // assembly version and the space-prefixed architecture.
                var application = ApplicationManager.ApplicationName + " " + EditionLabel.Trim() + Environment.NewLine + "Version: " + SystemManager.AssemblyVersion + architecture;
                
                var info = string.Empty;
                if (ConnectionManager.DataSource != null)
                {
                    info = "Data source type: " + ConnectionManager.DataSource.DataSourceType + Environment.NewLine;
                }

                // This header repeats the layout of BuildSendMessage, so a change to one should be
                // made in the other too.
                info = info
                    + (string.IsNullOrEmpty(SystemManager.RunningArchitectureBit) ? string.Empty : "Running architecture: " + SystemManager.RunningArchitectureBit + Environment.NewLine)
                    + "Culture: " + System.Windows.Forms.Application.CurrentCulture.Name + Environment.NewLine
                    + "OS: " + SystemService.OSInfo;

                if (!string.IsNullOrEmpty(generatedMessage))
                {
                    info = string.Format("{0}{1}{1}==============================================={1}{1}{2}", info, Environment.NewLine, generatedMessage);
                }
                
                var subject = ApplicationManager.ApplicationName + " - Database Schema";
                WebProxy.SendSupportMessage(emailInfo.CompanyName, emailInfo.Email, subject, emailInfo.Message, info, application, null);
            }

            return true;
        }
        
        /// <summary>
        /// Control copies the message to the clipboard and returns false; otherwise the support
        /// dialog runs, and Cancel returns false.
        /// </summary>
        public static bool SendSupportMessage(string subject, string message, bool includeInfo = true, List<RDMOEmailAttachment> attachments = null)
        {
            if (IsControlDown())
            {
                ClipboardManager.SetText(message);
                return false;
            }
            
            // show email info
            var emailInfo = GetEmailInfo();
            List<RDMOEmailAttachment> emailAttachmentList;
            
            if (!ShowSendSupport(ref emailInfo, includeInfo, message, out emailAttachmentList))
            {
                return false;
            }

            // With includeInfo the caller's attachments are appended to the ones the dialog
            // generated; without it the dialog's list is dropped and the caller's list, possibly
            // null, is sent unchanged.
            if (includeInfo)
            {
                if (attachments != null && attachments.Count > 0)
                {
                    foreach (var attach in attachments)
                    {
                        emailAttachmentList.Add(attach);
                    }
                }

                attachments = emailAttachmentList;
            }
            
            using (new WaitCursor())
            {
                var info = BuildSendMessage(message);
                
                var architecture = SystemManager.RunningArchitectureBit;
                if (!string.IsNullOrEmpty(architecture))
                {
                    architecture = " " + architecture;
                }
                
                var application = ApplicationManager.ApplicationName + " " + EditionLabel.Trim() + Environment.NewLine + "Version: " + SystemManager.AssemblyVersion + architecture;

                // An empty subject becomes "Support", and the application name is always added in
                // front, as in "<app> - Support".
                if (string.IsNullOrEmpty(subject))
                {
                    subject = "Support";
                }

                subject = ApplicationManager.ApplicationName + " - " + subject;
                WebProxy.SendSupportMessage(emailInfo.CompanyName, emailInfo.Email, subject, emailInfo.Message, info, application, attachments);
            }
            return true;
        }
        
        public static void ShowSaveResultError(SaveResult result, string details)
        {
            // Converts the result with ToRDMO and reuses the overload below, so both result types
            // show the same messages.
            ShowSaveResultError(result.ToRDMO(), details);
        }
        
        public static void ShowSaveResultError(RDMOSaveResult result, string details)
        {
            // Error shows as an error and the other listed results as warnings; any result not
            // listed here, such as a success, shows nothing.
            switch (result)
            {
                case RDMOSaveResult.Error:
                    UIService.ShowErrorMessage(BuildFullErrorMessage(MsgResources.UnableToSaveEntry, details));
                    break;
                
                case RDMOSaveResult.AccessDenied:
                    UIService.ShowWarningMessage(BuildFullErrorMessage(MsgResources.UnableToSaveAccessDenied, details));
                    break;
                
                case RDMOSaveResult.InvalidData:
                    UIService.ShowWarningMessage(BuildFullErrorMessage(MsgResources.UnableToSaveInvalidData, details));
                    break;
                
                case RDMOSaveResult.AlreadyExists:
                    UIService.ShowWarningMessage(BuildFullErrorMessage(MsgResources.UnableToSaveAlreadyExists, details));
                    break;
                
                case RDMOSaveResult.MaximumReached:
                    UIService.ShowWarningMessage(BuildFullErrorMessage(MsgResources.UnableToAddTheSessionYouHaveReachedTheMaximumAllowedForYourSubscription, details));
                    break;
                
                case RDMOSaveResult.InvalidReference:
                    UIService.ShowWarningMessage(BuildFullErrorMessage(MsgResources.UnableToSaveNotFound, details));
                    break;
                
                case RDMOSaveResult.SubscriptionExpired:
                    UIService.ShowWarningMessage(BuildFullErrorMessage(MsgResources.UnableToSaveLicenseExpired, details));
                    break;
            }
        }
        
        public static RDMOSaveBackupResult StarBackupHistory(string dataSourceName, int selectedId, bool star)
        {
            return EnsureLogged(false) ? WebProxy.StarBackupHistory(dataSourceName, selectedId, star) : RDMOSaveBackupResult.NoResult;
        }
        
        public static RDMOSubscriptionType ToRDMOSubscriptionType(SubscriptionProductType subscriptionType)
        {
            // Only the four paid subscription types map by name; every other value, including new
            // ones, becomes RDMfree.
            switch (subscriptionType)
            {
                case SubscriptionProductType.RDMenterprise:
                    return RDMOSubscriptionType.RDMenterprise;
                
                case SubscriptionProductType.RDMprofessional:
                    return RDMOSubscriptionType.RDMprofessional;
                
                case SubscriptionProductType.RDMteamenterprise:
                    return RDMOSubscriptionType.RDMteamenterprise;
                
                case SubscriptionProductType.RDMteamprofessional:
                    return RDMOSubscriptionType.RDMteamprofessional;
                
                default:
                    return RDMOSubscriptionType.RDMfree;
            }
        }
        
        /// <summary>
        /// Returns true after a successful login even if no license is found; GetUserLicenses is
        /// called only for its side effect, and its result is ignored.
        /// </summary>
        private static bool ApplyFreeEditionLicense()
        {
            if (EnsureLogged(false) == false)
            {
                return false;
            }
            
            // Use getUserLicenses, which will add all license serials of the user to 
            // the local serial vault
            GetUserLicenses();
            return true;
        }
        
        private static string BuildFullErrorMessage(string firstPart, string details)
        {
            // Details go after a blank line: "A" with details "B" gives "A\r\n\r\nB"; null or
            // empty details return the first part unchanged.
            var result = firstPart;
            if (string.IsNullOrEmpty(details) == false)
            {
                result = result + "\r\n\r\n" + details;
            }
            return result;
        }
        
        private static bool EnsureLogged(bool forcePromptLucid)
        {
            // Login runs only when IsLogged is false, and always with isFirstLogin false, so no
            // stored user name is passed to the client.
            return IsLogged || Login(forcePromptLucid, false);
        }
        
        private static object EscapeDataString(string value)
        {
            // Null or empty gives an empty string; other text is percent-encoded for a query
            // value, so "a b@c" becomes "a%20b%40c".
            return string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value);
        }
        
        /// <summary>
        /// Returns true only when the response body is exactly "OK!"; an empty or null stream, any
        /// other text, or any exception gives false.
        /// </summary>
        private static bool Execute(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.KeepAlive = false;
            
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (var sr = new StreamReader(stream))
                            {
                                var result = sr.ReadToEnd();
                                
                                if (result == "OK!")
                                {
                                    return true;
                                }
                            }
                        }
                        
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return false;
            }
        }
        
        private static string GetBackupKey()
        {
            // ReSharper disable once LocalizableElement
            return Constant.GeneratedKey;
        }
        
        /// <summary>
        /// The email comes from the logged-in account when there is one, locked from editing;
        /// otherwise a saved ErrorEmail wins, then the license token's email, then the standard
        /// registration email, then the account user name.
        /// </summary>
        private static EmailInfo GetEmailInfo()
        {
            var emailInfo = new EmailInfo();
            emailInfo.Email = OptionManager.Options.ErrorEmail;
            emailInfo.CompanyName = OptionManager.Options.ErrorCompany;
            emailInfo.Name = OptionManager.Options.ErrorName;
            var token = OptionManager.Options.LocalLicenseToken;
            
            if (IsLogged)
            {
                emailInfo.Email = LoggedUserName;
                emailInfo.LockedEmail = true;
            }
            else if (string.IsNullOrEmpty(OptionManager.Options.ErrorEmail))
            {
                if (string.IsNullOrEmpty(token.Email))
                {
                    if (string.IsNullOrEmpty(OptionManager.Options.StandardRegistrationEmail))
                    {
                        emailInfo.Email = OptionManager.Options.RDMOUserName;
                    }
                    else
                    {
                        emailInfo.Email = OptionManager.Options.StandardRegistrationEmail;
                    }
                }
                else
                {
                    emailInfo.Email = token.Email;
                }
            }
            
            // The name falls back to the license token's name only when no name was saved from an
            // earlier dialog.
            if (string.IsNullOrEmpty(OptionManager.Options.ErrorName))
            {
                emailInfo.Name = token.Name;
            }
            
            return emailInfo;
        }
        
        private static Stream ProtectBackup(Stream stream)
        {
            using (var gzipStream = StreamUtils.GetCompressedGZipStream(stream))
            {
                return UnsafeEncryptionManager.Obfuscate(gzipStream, GetBackupKey());
            }
        }
        
        private static byte[] UnProtectBackup(byte[] data)
        {
            if (ArrayUtils.IsNullOrEmpty(data))
            {
                return data;
            }
            
            data = UnsafeEncryptionManager.Deobfuscate(data, GetBackupKey());
            
            if (data == null)
            {
                UIService.ShowErrorMessage(MsgResources.UnableToDecryptTheData);
                return new byte[0];
            }
            
            using (var stream = new MemoryStream(data))
            {
                stream.Position = 0;
                using (var gzipStream = StreamUtils.GetUncompressedGZipStream(stream))
                {
                    return StreamUtils.ToArray(gzipStream);
                }
            }
        }

        /// <summary>
        /// A stored user name is passed only on the first login; otherwise user and password are
        /// null, and the client handles any prompt, while a progress indicator is shown during the
        /// blocking call.
        /// </summary>
        private static RDMOLoginEntity GetLoginInfo(bool forcePromptLucid, bool isFirstLogin = false)
        {
            string user = null;
            if (isFirstLogin)
            {
                user = OptionManager.Options.RDMOUserName;
            }

            using (new WaitProgressHandler(MsgResources.ConnectingToRemoteDesktopManagerOnline, 500))
            {
                return WebProxy.Login(user, null, forcePromptLucid, UIResources.lblApplication, "");
            }
        }

        private static string GetProductInfo(string architecture, string trial)
        {
            // Joins name, optional Mac marker, edition label, an HTML line break with the version,
            // then architecture and trial text; for the free edition the empty label leaves only
            // the single space before the break.
            return ApplicationService.ApplicationName + (ApplicationManager.IsMac ? " Mac" : string.Empty) + " " + EditionLabel + string.Format("<br/>Version: {0}", SystemManager.AssemblyVersion) + architecture + trial;
        }

        private static bool IsControlDown()
        {
            // Reads the live modifier state at call time, so Control must be held while the action
            // starts.
            return (Gdk.Keymap.Default.ModifierState & (uint)Gdk.ModifierType.ControlMask) != 0;
        }

        private static bool IsShiftDown()
        {
            return (Gdk.Keymap.Default.ModifierState & (uint)Gdk.ModifierType.ShiftMask) != 0;
        }

        /// <summary>
        /// On Cancel the attachment list is null and false is returned; on confirm the edited
        /// company and email are saved to options, but the name is not.
        /// </summary>
        private static bool OpenTicket(ref EmailInfo emailInfo, out List<RDMOEmailAttachment> attachments)
        {
            var result = UIService.ShowRDMOSendSupportMessageView(emailInfo, true, null);
            if (result.Canceled)
            {
                attachments = null;
                return false;
            }

            emailInfo = result.EmailInfo;
            attachments = GenerateTicketAttachments(result.SendDataSourceInfo, result.SendDiagnostic);

            OptionManager.Options.ErrorCompany = emailInfo.CompanyName;
            OptionManager.Options.ErrorEmail = emailInfo.Email;
            OptionManager.SaveOptions();

            return true;
        }

        /// <summary>
        /// Returns true when the user cancels, the opposite of the Show methods below; the dialog
        /// runs through UIService.Invoke, and the incoming values are only kept if the dialog is
        /// canceled.
        /// </summary>
        private static bool ShowLogin(ref string userName, ref string password, RDMOLoginDialogSource dialogSource)
        {
            var tempUsername = userName;
            var tempPassword = password;
            bool needReturns = false;
            UIService.Invoke(() =>
            {
                var dialog = UIService.ShowRDMOLogin(OptionManager.Options.RDMOUserName, string.Empty, RDMOLoginMode.Default, false);
                if (!dialog.Canceled)
                {
                    tempUsername = dialog.Email;
                    tempPassword = dialog.Password;
                    // Confirming the dialog also saves the email and the automatic sign-in choice
                    // to options.
                    OptionManager.Options.RDMOUserName = dialog.Email;
                    OptionManager.Options.RDMOAutomaticSignIn = dialog.AutomaticSignIn;
                }
                else
                {
                    needReturns = true;
                    return;
                }
            });
            userName = tempUsername;
            password = tempPassword;
            return needReturns;
        }

        private static bool ShowSendError(ref EmailInfo emailInfo)
        {
            // The dialog returns null on Cancel, which becomes false; otherwise company, email and
            // name are saved.
            emailInfo = UIService.ShowRDMOSendErrorMessageView(emailInfo, null);
            if (emailInfo == null)
            {
                return false;
            }
            
            OptionManager.Options.ErrorCompany = emailInfo.CompanyName;
            OptionManager.Options.ErrorEmail = emailInfo.Email;
            OptionManager.Options.ErrorName = emailInfo.Name;
            OptionManager.SaveOptions();

            return true;
        }

        private static bool ShowSendSchema(ref EmailInfo emailInfo, string body)
        {
            // Same pattern as ShowSendError, but only company and email are saved.
            emailInfo = UIService.ShowRDMOSendDBSchemaMessageView(emailInfo, body, null);
            if (emailInfo == null)
            {
                return false;
            }

            OptionManager.Options.ErrorCompany = emailInfo.CompanyName;
            OptionManager.Options.ErrorEmail = emailInfo.Email;
            OptionManager.SaveOptions();

            return true;
        }

        private static bool ShowSendSupport(ref EmailInfo emailInfo, bool includeInfo, string message, out List<RDMOEmailAttachment> attachments)
        {
            // includeInfo is passed to the dialog, and the attachments are built from the dialog's
            // data source and diagnostic choices, as in OpenTicket.
            var result = UIService.ShowRDMOSendSupportMessageView(emailInfo, includeInfo, null);
            if (result.Canceled)
            {
                attachments = null;
                return false;
            }

            emailInfo = result.EmailInfo;
            attachments = GenerateTicketAttachments(result.SendDataSourceInfo, result.SendDiagnostic);
            
            OptionManager.Options.ErrorCompany = emailInfo.CompanyName;
            OptionManager.Options.ErrorEmail = emailInfo.Email;
            OptionManager.SaveOptions();

            return true;
        }
        
        /// <summary>
        /// Adapter passed to CloudManager.CreateWebClient so the client can read the server URL and
        /// call back into the static Login and Logout.
        /// </summary>
        public class CloudManagerWrapper : ICloudDataSource
        {
            string ICloudDataSource.Server
            {
                get { return RDMOManager.Server; }
            }
            
            public bool RequiresCloudAuthentication
            {
                // Always true, so the client always treats this source as needing the account
                // login.
                get { return true; }
            }
            
            void ICloudDataSource.Login()
            {
                // Calls Login without forcing the prompt and without a first-login user name, and
                // ignores its bool result.
                RDMOManager.Login(false, false);
            }
            
            void ICloudDataSource.Logoff(bool resetCredentials)
            {
                RDMOManager.Logout(resetCredentials);
            }
        }
    }
}
