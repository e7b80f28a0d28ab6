/*
 * Handles web browser entries in two classes. The connector descriptor renders an entry as an HTML
 * block for export and chooses an embedded or external connector. The type descriptor declares
 * capabilities, browser sub-types, icons and installation paths, and converts an entry to XML and
 * CSV. Host handling centres on the entry's URL: the getters read WebBrowserUrlMain and the Web
 * settings, while SetHost and SetHostPort rewrite WebBrowserUrl by filling host variables or
 * adding an http or https scheme. Before any password is exported, it passes the same
 * SecurityManager checks.
 */
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class WebBrowserConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // Only parameters is checked for null; the connection is dereferenced further down
            // without a check.
            if (parameters == null) { return string.Empty; }

            StringBuilder sb = new StringBuilder();

            // Every WriteItemContentStart is paired with a WriteItemContentEnd. There is one pair
            // by default, and a second pair when meta-information URLs exist, with the final end
            // call closing whichever section is open.
            HtmlExportService.WriteItemContentStart(HtmlStyleName, sb);

            //Write common column presented in this order
            HtmlExportService.WriteRowHref("URL", UIResources.lblUrl, connection.WebBrowserUrl, sb);
            HtmlExportService.WriteRow("Host", UIResources.lblHost, ConnectionTypeService.GetHost(connection), sb);
            HtmlExportService.WriteRowTags("AlternateHost", UIResources.lblHost, connection.AlternateHostList, sb);

            // Credential rows are written only when the type supports credentials and
            // GetCredentialInfo returns a value for the export mode; otherwise the block has no
            // user, domain or password rows.
            if (Descriptor.SupportCredentials)
            {
                var info = GetCredentialInfo(connection, parameters.Mode);

                if (info != null)
                {
                    HtmlExportService.WriteRow("UserName", UIResources.lblUserName, info.UserName, sb);
                    HtmlExportService.WriteRow("Domain", UIResources.lblDomain, info.Domain, sb);

                    // The global switch and the per-entry check must both permit revealing; the
                    // outcome is handed to WriteRowPassword together with the export parameters.
                    var allowPassword = !SecurityManager.RevealPasswordDisabled && SecurityManager.AllowRevealPassword(connection, false);
                    HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, info.Password, parameters, sb, allowPassword);
                }
            }

            HtmlExportService.WriteRowDescription("EquivalentsUrls", UIResources.lblEquivalentURLs, DataEntryConnection.GetEquivalentUrlDescription(connection.Web.EquivalentUrlItems), sb, true, true);

            // Lets the base class append its own custom rows before the optional server links
            // section.
            ExportToHtmlCustom(connection, parameters, sb);

            //Meta Info
            if (!string.IsNullOrWhiteSpace(connection.MetaInformation.ServerHomePageUrl) || !string.IsNullOrWhiteSpace(connection.MetaInformation.ServerRemoteManagementUrl))
            {
                HtmlExportService.WriteItemContentEnd(sb);
                HtmlExportService.WriteItemContentStart(HtmlStyleName, sb);

                HtmlExportService.WriteRowHref("ServerHomePageUrl", UIResources.mnuServerHomePage, connection.MetaInformation.ServerHomePageUrl, sb, SvgNames.Home, ImagePaletteType.OnPrimary);
                HtmlExportService.WriteRowHref("ServerRemoteManagementUrl", UIResources.mnuServerRemoteManagement, connection.MetaInformation.ServerRemoteManagementUrl, sb, SvgNames.HomeManagement, ImagePaletteType.OnPrimary);
            }
            HtmlExportService.WriteItemContentEnd(sb);

            return sb.ToString();
        }

        /// <summary>
        /// Embedded only when the mode is not External and either the entry's OpenEmbedded flag is
        /// set or the mode is Embedded. For example, an unspecified mode with OpenEmbedded true
        /// gives embedded.
        /// </summary>
        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            var internalExecution = false;

            if (openConnectionMode != OpenConnectionMode.External)
            {
                if (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.Embedded)
                {
                    internalExecution = true;
                }
            }
            return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, internalExecution);
        }
    }

    public class WebBrowserConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        #region Field

        /// <summary>
        /// Small and large icon pairs for each browser, loaded from ImageResources in the
        /// constructor.
        /// </summary>
        private readonly Image smallImageDefault;
        private readonly Image largeImageDefault;
        private readonly Image smallImageFirefoxMozNET;
        private readonly Image largeImageFirefoxMozNET;
        private readonly Image smallImageIE;
        private readonly Image largeImageIE;
        private readonly Image smallImageSafari;
        private readonly Image largeImageSafari;
        private readonly Image smallImageChrome;
        private readonly Image largeImageChrome;
        private readonly Image smallImageEdge;
        private readonly Image largeImageEdge;
        private readonly Image smallImageOpera;
        private readonly Image largeImageOpera;

        #endregion

        #region Properties

        /// <summary>
        /// Builds a new array on every read, so a caller that changes its copy does not affect
        /// anyone else; Safari is the only entry.
        /// </summary>
        public static WebBrowserApplication[] ExcludedExternalTypes
        {
            get 
            { 
                return new WebBrowserApplication[] { 
                    WebBrowserApplication.Safari,
                }; 
            }
        }

        /// <summary>
        /// The display names and file names below are used by RegisterInstallationPaths and, for
        /// Safari and Chrome, by SupportedApplications.
        /// </summary>
        public const string SAFARI_APPLICATION_NAME = "Apple Safari";
        public const string GOOGLE_CHROME_APPLICATION_NAME = "Google Chrome";
        public const string FIREFOX_APPLICATION_NAME = "Firefox";
        public const string SAFARI_APPLICATION_FILE_NAME = "safari.app";
        public const string GOOGLE_CHROME_APPLICATION_FILE_NAME = "chrome.app";
        public const string FIREFOX_APPLICATION_FILE_NAME = "firefox.app";

        #endregion

        #region Constructor

        /// <summary>
        /// Enables embedded and external opening, pre-connect, batch edit, credentials, overrides,
        /// network scan and session recording. It then loads the icons, lists six supported
        /// applications and registers installation paths as the last step.
        /// </summary>
        public WebBrowserConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_WebBrowser, ConnectionType.WebBrowser, SvgNames.Web)
        {
            this.SupportEmbedded = true;
            this.SupportExternal = true;
            this.SupportPreConnect = true;
            this.SupportBatchEdit = true;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
            this.SupportConnectionOverrides = true;
            this.SupportNetworkScan = true;
            this.SupportSessionRecording = true;

            this.ConnectionSubCategory = ConnectionRemoteConnectionCategory.Desktop;

            smallImageDefault = ImageResources.SessionWebBrowserSmall;
            largeImageDefault = ImageResources.SessionWebBrowserLarge;
            smallImageFirefoxMozNET = ImageResources.SessionFirefoxSmall;
            largeImageFirefoxMozNET = ImageResources.SessionFirefoxLarge;
            smallImageIE = ImageResources.SessionIESmall;
            largeImageIE = ImageResources.SessionIELarge;
            smallImageSafari = ImageResources.SessionSafariSmall;
            largeImageSafari = ImageResources.SessionSafariLarge;
            smallImageChrome = ImageResources.SessionGoogleChromeSmall;
            largeImageChrome = ImageResources.SessionGoogleChromeLarge;

            smallImageChrome = ImageResources.SessionGoogleChromeSmall;
            largeImageChrome = ImageResources.SessionGoogleChromeLarge;

            smallImageEdge = ImageResources.SessionEdgeSmall;
            largeImageEdge = ImageResources.SessionEdgeLarge;
            smallImageOpera = ImageResources.SessionOperaSmall;
            largeImageOpera = ImageResources.SessionOperaLarge;

            SupportBuiltIn = true;
            SupportedApplications = new string[] { SAFARI_APPLICATION_NAME, GOOGLE_CHROME_APPLICATION_NAME, "Internet Explorer", "Mozilla Firefox", "Microsoft Edge", "Opera" };
            SupportHostRepository = HostTypeManager.IsRepositorySupported;

            RegisterInstallationPaths();
        }

        #endregion
        /// <summary>
        /// Adds three installation path entries, for Chrome, Firefox and Safari. Each one combines
        /// a settings key, the Program Files folder of the current process, the application file
        /// name, a label built with a localized suffix, the Web category and an icon.
        /// </summary>
        private void RegisterInstallationPaths()
        {
            string baseInstallationPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            this.InstallationPathInfoList.Add(new InstallationPathInfo(string.Empty, GOOGLE_CHROME_APPLICATION_NAME, ConnectionType.WebBrowser, "GoogleChromeInstallationPath", baseInstallationPath, GOOGLE_CHROME_APPLICATION_FILE_NAME, "Google Chrome (chrome.exe) " + MsgResources.InstallationPath, "Web", "http://www.google.com/chrome", SvgNames.GoogleChrome, false, false, false, "GoogleChrome"));
            this.InstallationPathInfoList.Add(new InstallationPathInfo(string.Empty, FIREFOX_APPLICATION_NAME, ConnectionType.WebBrowser, "FirefoxInstallationPath", baseInstallationPath, FIREFOX_APPLICATION_FILE_NAME, "Mozilla Firefox (firefox.exe) " + MsgResources.InstallationPath, "Web", "http://www.mozilla.com/en-US/firefox/firefox.html", SvgNames.Firefox, false, true, false, FIREFOX_APPLICATION_NAME));
            this.InstallationPathInfoList.Add(new InstallationPathInfo(string.Empty, SAFARI_APPLICATION_NAME, ConnectionType.WebBrowser, "SafariInstallationPath", baseInstallationPath, SAFARI_APPLICATION_FILE_NAME, "Safari (safari.exe) " + MsgResources.InstallationPath, "Web", "http://www.apple.com/safari/download/", SvgNames.Safari, false, false, false, "safari"));
        }
        /// <summary>
        /// Seven browser enum names in a fixed order; GetSvgName maps each of these strings back to
        /// an icon.
        /// </summary>
        public override string[] ConnectionSubTypeValues
        {
            get
            {
                return new string[] {
                    WebBrowserApplication.ApplicationDefault.ToString(),
                    WebBrowserApplication.Firefox.ToString(),
                    WebBrowserApplication.Chrome.ToString(),
                    WebBrowserApplication.InternetExplorer.ToString(),
                    WebBrowserApplication.Safari.ToString(),
                    WebBrowserApplication.Opera.ToString(),
                    WebBrowserApplication.Edge.ToString()
                };
            }
        }

        public override string DefaultOS => "None";

        public override string[] Keywords
        {
            get
            {
                // Uppercase search terms, returned as a new array on each read.
                return new string[] { "CHROME", "FIREFOX", "IE", "INTERNET EXPLORER", "GOOGLE", "SAFARI", "GECKO", "MOZNET", "EDGE", "OPERA" };
            }
        }

        /// <summary>
        /// Host and URL nodes are always written, followed by a blank line, then an optional
        /// Credential element, then whatever ExportToXmlCustom appends.
        /// </summary>
        public override string ExportToXml(Connection connection, bool allowPassword)
        {
            StringBuilder sb = new StringBuilder();
            ExportXmlManager.AddXmlNode(sb, "Host", ConnectionTypeService.GetHost(connection), true);
            ExportXmlManager.AddXmlNode(sb, "URL", connection.WebBrowserUrl, true);
            sb.AppendLine();
            if (SupportCredentials)
            {
                // The Credential element appears when any one of user name, domain or password is
                // non-empty. If only a password is set, the element is still emitted even when the
                // password node itself is withheld below.
                if (!String.IsNullOrEmpty(ConnectionTypeService.GetHostUserName(connection, false))
                    || !String.IsNullOrEmpty(ConnectionTypeService.GetHostDomain(connection, false))
                    || !String.IsNullOrEmpty(ConnectionTypeService.GetHostPassword(connection, false)))
                {
                    sb.AppendLine("<Credential>");
                    ExportXmlManager.AddXmlNode(sb, "UserName", ConnectionTypeService.GetHostUserName(connection, false), true);
                    ExportXmlManager.AddXmlNode(sb, "Domain", ConnectionTypeService.GetHostDomain(connection, false), true);
                    // Password node is omitted when revealing is disabled or not allowed for this
                    // entry, or when the allowPassword argument is false.
                    if (allowPassword && !SecurityManager.RevealPasswordDisabled
                        && SecurityManager.AllowRevealPassword(connection, false))
                    {
                        ExportXmlManager.AddXmlNode(sb, "Password", ConnectionTypeService.GetHostPassword(connection, false), true);
                    }
                    sb.AppendLine("</Credential>");
                }
            }
            this.ExportToXmlCustom(connection, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Six fixed columns come first, and GetCsvColumnsCustom may append more after them.
        /// </summary>
        public override string[] GetCsvColumns(Connection connection)
        {
            var columns = new List<string>() { "Host", "URL", "Port", "CredentialUserName", "CredentialDomain", "CredentialPassword" };
            GetCsvColumnsCustom(connection, columns);
            return columns.ToArray();
        }

        /// <summary>
        /// Returns six values in the same order as the six fixed columns of GetCsvColumns.
        /// </summary>
        public override string[] GetCsvValues(Connection connection, bool allowPassword)
        {
            var host = ConnectionTypeService.GetHost(connection);
            var url = connection.WebBrowserUrl;
            // A positive port is formatted with the invariant culture, so 8080 becomes "8080";
            // zero or a negative value becomes an empty string.
            var port = (connection.HostPort > 0) ? connection.HostPort.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

            string userName = string.Empty;
            string domain = string.Empty;
            string password = string.Empty;

            // When credentials are not supported, user name, domain and password stay empty
            // strings. The password is filled only when allowPassword is true and both
            // SecurityManager checks pass.
            if (this.SupportCredentials)
            {
                userName = ConnectionTypeService.GetHostUserName(connection, false);
                domain = ConnectionTypeService.GetHostDomain(connection, false);
                if (allowPassword && !SecurityManager.RevealPasswordDisabled
                    && SecurityManager.AllowRevealPassword(connection, false))
                {
                    password = ConnectionTypeService.GetHostPassword(connection, false);
                }
            }

            var values = new List<string>() { host, url, port, userName, domain, password };
            return values.ToArray();
        }

        public override int GetDefaultPort(Connection connection)
        {
            if (connection == null) { return 80; }
            if (connection.WebBrowserUrlMain.ToUpperInvariant().StartsWith("HTTPS://"))
            {
                return 443;
            }
            return 80;
        }

        /// <summary>
        /// Host extraction is delegated to ConnectionBusinessHelper, whereas the other getters
        /// below read WebBrowserUrlMain or the Web settings directly.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            return ConnectionBusinessHelper.GetWebBrowserHost(connection);
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.Web.Domain;
        }

        public override string GetHostFull(Connection connection)
        {
            return connection.WebBrowserUrlMain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Web.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            Uri.TryCreate(connection.WebBrowserUrlMain, UriKind.Absolute, out Uri result);
            return result?.Port ?? 80;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.Web.UserName;
        }

        public override string GetHostWithPort(Connection connection)
        {
            Uri.TryCreate(connection.WebBrowserUrlMain, UriKind.Absolute, out Uri result);
            if (result == null) { return null; }
            if (result.Port == 80) { return result.Host; }
            return string.Format("{0}:{1}", result.Host, result.Port);
        }

        public override string GetParameter(Connection connection)
        {
            return connection.WebBrowserUrlMain;
        }

        /// <summary>
        /// Compares the string against each browser enum name. A null or unrecognised sub-type
        /// falls back to the descriptor's base SvgName.
        /// </summary>
        public override string GetSvgName(string connectionSubType)
        {
            if (connectionSubType == WebBrowserApplication.ApplicationDefault.ToString())
            {
                return SvgNames.Web;
            }
            else if (connectionSubType == WebBrowserApplication.Firefox.ToString())
            {
                return SvgNames.Firefox;
            }
            else if (connectionSubType == WebBrowserApplication.InternetExplorer.ToString())
            {
                return SvgNames.IE;
            }
            else if (connectionSubType == WebBrowserApplication.Chrome.ToString())
            {
                return SvgNames.GoogleChrome;
            }
            else if (connectionSubType == WebBrowserApplication.Safari.ToString())
            {
                return SvgNames.Safari;
            }
            else if (connectionSubType == WebBrowserApplication.Opera.ToString())
            {
                return SvgNames.Opera;
            }
            else if (connectionSubType == WebBrowserApplication.Edge.ToString())
            {
                return SvgNames.Edge;
            }

            return base.SvgName;
        }

        public override string GetUrl(Connection connection)
        {
            return connection.WebBrowserUrlMain;
        }

        /// <summary>
        /// The sub-type does not affect the result, so every browser sub-type matches as long as
        /// the connection type is WebBrowser.
        /// </summary>
        public override bool IsOfType(ConnectionType connectionType, string connectionSubType)
        {
            return this.ConnectionType == connectionType;
        }

        public override void SetHost(Connection connection, string host)
        {
            #region Checks

            // A null or empty host leaves the URL unchanged.
            if (String.IsNullOrEmpty(host)) { return; }

            #endregion

            if (host.ToUpper().StartsWith(("HTTP")))
            {
                if (host.ToUpper().StartsWith("HTTP://"))
                {
                    if (connection.Web.ForceHttps)
                    {
                        host = Regex.Replace(host, "http://", "https://", RegexOptions.IgnoreCase);
                    }
                }
                connection.WebBrowserUrl = host;
                return;
            }

            // From here on the value is a bare host, possibly with a port, and it is merged into
            // the existing URL or used to build a new one.
            var port = BusinessManager.HelperService.ExtractPort(host);

            // If the current URL contains host variables, they are substituted in place so the
            // rest of the URL is kept. The host and parent-host variables both receive the given
            // host, including any port, and the without-domain variable receives
            // GetHostWithoutDomain of it.
            if (connection.WebBrowserUrl != null && (connection.WebBrowserUrl.Contains(VariableManager.HostVariable) || connection.WebBrowserUrl.Contains(VariableManager.HostParentVariable) || connection.WebBrowserUrl.Contains(VariableManager.HostWithoutDomainVariable)))
            {
                connection.WebBrowserUrl = connection.WebBrowserUrl.Replace(VariableManager.HostVariable, host);
                connection.WebBrowserUrl = connection.WebBrowserUrl.Replace(VariableManager.HostParentVariable, host);
                connection.WebBrowserUrl = connection.WebBrowserUrl.Replace(VariableManager.HostWithoutDomainVariable, VariableManager.GetHostWithoutDomain(host));
            }
            else
            {
                if (port == 443 || connection.Web.ForceHttps)
                {
                    connection.WebBrowserUrl = "https://" + BusinessManager.HelperService.TrimPort(host);
                }
                else
                {
                    connection.WebBrowserUrl = "http://" + host;
                }
            }
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            connection.Web.Domain = domain;
        }

        /// <summary>
        /// Stores the value verbatim, without the scheme and variable handling that SetHost
        /// applies.
        /// </summary>
        public override void SetHostFull(Connection connection, string host)
        {
            connection.WebBrowserUrl = host;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.Web.Password = password;
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            this.SetHost(connection, connection.WebBrowserUrl.Replace("$DYNAMIC_PORT$", port.ToString()));
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            connection.Web.UserName = userName;
        }
    }
}
