using System;
using System.Collections.Generic;
using System.Security;
using System.Text.RegularExpressions;
using Daldevel.Server.Pam.Dto;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ProtocolHandlerManager
    {
        /// <summary>
        /// The Extract methods match the name case-insensitively by prefix and return the value as
        /// it appears in the query, still URL-encoded; a null url or a missing name gives an empty
        /// string.
        /// </summary>
        public static string ExtractAccessRequestIDParameter(Uri url)
        {
            return ExtractUrlOpenParameter(url, "accessrequestID");
        }

        public static string ExtractDataSourceUrlOpenParameter(Uri url)
        {
            return ExtractUrlOpenParameter(url, "datasource");
        }

        public static string ExtractPAMCredentialOpenParameter(Uri url)
        {
            return ExtractUrlOpenParameter(url, "pamcheckoutid");
        }

        public static string ExtractRepositoryUrlOpenParameter(Uri url)
        {
            return ExtractUrlOpenParameter(url, "repository");
        }

        public static string ExtractSessionUrlOpenParameter(Uri url)
        {
            return ExtractUrlOpenParameter(url, "session");
        }

        public static string ExtractUrlDefaultParameter(Uri url)
        {
            return ExtractUrlOpenParameter(url, "parameter");
        }

        public static string GenerateAccessRequestUri(ProtocolHandlerAction action, string accessRequestID)
        {
            // The enum member's name becomes the host, and accessRequestID is inserted without
            // encoding.
            return $"rdm://{action}?accessrequestID={accessRequestID}";
        }

        public static string GenerateFilterUri(string value)
        {
            // A null or empty value gives an empty string. The value is inserted without encoding.
            return string.IsNullOrEmpty(value) ? string.Empty : @"rdm://action?Filter=" + value;
        }

        public static string GeneratePamCheckoutUri(PamCheckout pamCheckout, ProtocolHandlerAction action)
        {
            if (pamCheckout == null)
                return string.Empty;

            string actionStr;
            switch (action)
            {
                case ProtocolHandlerAction.ApprovePAM:
                    actionStr = "approvePAM";
                    break;
                case ProtocolHandlerAction.CheckInPAM:
                    actionStr = "checkInPAM";
                    break;
                default:
                    actionStr = string.Empty;
                    break;
            }

            if (string.IsNullOrEmpty(actionStr))
                return string.Empty;

            return $"rdm://{actionStr}?pamCheckoutID={pamCheckout.ID}";
        }

        public static string GenerateUri(Connection connection, ProtocolHandlerAction action)
        {
            if (connection == null)
                return string.Empty;

            string actionString;

            switch (action)
            {
                case ProtocolHandlerAction.Edit:
                    actionString = "edit";
                    break;
                case ProtocolHandlerAction.View:
                    actionString = "view";
                    break;
                case ProtocolHandlerAction.Select:
                    actionString = "select";
                    break;
                // Any action other than Edit, View or Select falls back to "open".
                default:
                    actionString = "open";
                    break;
            }

            // A template link names the template by ID and ends with Host=?, which
            // ParseQueryString reads back as the host "?". Other links name the repository and the
            // session.
            if (connection.IsTemplate)
            {
                return $"rdm://{actionString}?DataSource={DataSourceManager.DBID}&Template={connection.ID}&Host=?";
            }
            else
            {
                string repository = ConnectionManager.DataSource.RepositoryID;
                // A private entry uses the current user's info ID in place of the data source's
                // repository ID.
                if (connection.IsPrivate)
                    repository = SecurityManager.UserInfoIDValue;

                return $"rdm://{actionString}?DataSource={DataSourceManager.DBID}&Repository={repository}&Session={connection.ID}";
            }
        }

        public static string GenerateUriAction(ProtocolHandlerAction action, string parameter = null)
        {
            // Without a parameter the link is just the action's enum name as its host. A parameter
            // is appended as written, without encoding.
            return string.IsNullOrEmpty(parameter)
                ? $"rdm://{action}"
                : $"rdm://{action}?parameter={parameter}";
        }

        public static int? Process(string argument)
        {
            ProtocolHandlerResult results = ParseUri(argument);

            // Because && binds tighter than ||, the argument is dropped only when parsing fails or
            // all five of data source, connection, template, filter and host are empty. Any one of
            // them is enough to go on.
            if (results == null || string.IsNullOrEmpty(results.DataSourceID) && string.IsNullOrEmpty(results.ConnectionID) && string.IsNullOrEmpty(results.TemplateID) && string.IsNullOrEmpty(results.Filter)
                && string.IsNullOrEmpty(results.HostName))
                return null;

            // Every field is copied, so text values missing from the link overwrite earlier state
            // with empty strings.
            AutoOpenManager.Action = results.Action;
            AutoOpenManager.DataSourceID = StringUtils.ToGuid(results.DataSourceID);
            // The single connection ID is wrapped in a one-element array.
            AutoOpenManager.ConnectionIDs = new[] {StringUtils.ToGuid(results.ConnectionID)};
            AutoOpenManager.CredentialID = results.CredentialID;
            AutoOpenManager.DynamicCredentialID = results.DynamicCredentialID;
            AutoOpenManager.Department = results.Department;
            AutoOpenManager.Repository = results.Repository;
            AutoOpenManager.HostName = results.HostName;
            AutoOpenManager.PortText = results.PortText;
            AutoOpenManager.UserName = results.UserName;
            AutoOpenManager.Domain = results.Domain;
            AutoOpenManager.Password = results.Password;
            AutoOpenManager.RDGateway = results.RDGateway;
            AutoOpenManager.TabPageText = results.TabPage;
            AutoOpenManager.TabTitle = results.TabTitle;
            AutoOpenManager.TemplateID = results.TemplateID;
            AutoOpenManager.Filter = results.Filter;
            AutoOpenManager.CustomField1 = results.CustomField1;
            AutoOpenManager.CustomField2 = results.CustomField2;
            AutoOpenManager.CustomField3 = results.CustomField3;
            AutoOpenManager.CustomField4 = results.CustomField4;
            AutoOpenManager.CustomField5 = results.CustomField5;

            return null;
        }

        /// <summary>
        /// Carries one parsed link from ParseUri to Process. Fields read through GetParameter are
        /// empty, not null, when the link lacks them.
        /// </summary>
        public class ProtocolHandlerResult
        {
            public ProtocolHandlerAction Action { get; set; }
            public string ConnectionID { get; set; }
            public string CredentialID { get; set; }
            public string CustomField1 { get; set; }
            public string CustomField2 { get; set; }
            public string CustomField3 { get; set; }
            public string CustomField4 { get; set; }
            public string CustomField5 { get; set; }
            public string DataSourceID { get; set; }
            public string Department { get; set; }
            public string Domain { get; set; }
            public string DynamicCredentialID { get; set; }
            public string Filter { get; set; }
            public string HostName { get; set; }
            public SecureString Password { get; set; }
            public string PortText { get; set; }
            public string RDGateway { get; set; }
            public string Repository { get; set; }
            public string TabPage { get; set; }
            public string TabTitle { get; set; }
            public string TemplateID { get; set; }
            public string UserName { get; set; }
        }

        private static string ExtractUrlOpenParameter(Uri url, string paramName)
        {
            if (url == null)
                return string.Empty;

            // Query begins with '?', which is removed before the entries are split on '&'.
            string[] values = url.Query.Replace("?", string.Empty).Split('&');
            var index = GetParameterIndex(values, paramName);
            if (index < 0)
                return string.Empty;

            // Only the text between the first and second '=' is returned. "session=abc" gives
            // "abc", and an entry with no '=' gives an empty string.
            values = values[index].Split('=');

            return ArrayUtils.IsNullOrEmpty(values) || values.Length < 2 ? string.Empty : values[1];
        }

        /// <summary>
        /// Keys must be given in upper case, since ParseQueryString upper-cases them. Values are
        /// decoded here; when ParseUri has already decoded the whole link, they are decoded twice.
        /// For example, "%2520" then becomes "%20" and then " ".
        /// </summary>
        private static string GetParameter(Dictionary<string, string> parameters, string property, bool decode = true)
        {
            // A missing key gives an empty string, never null.
            if (!parameters.ContainsKey(property))
                return string.Empty;

            return decode
                ? HtmlUtils.UrlDecode(parameters[property])
                : parameters[property];
        }

        private static int GetParameterIndex(string[] values, string paramName)
        {
            for (int i = 0; i < values.Length; i++)
            {
                // Matching is by prefix, so the first entry that starts with the name is taken;
                // "Session=1" matches "session".
                if (values[i].ToLower().StartsWith(paramName.ToLowerInvariant()))
                {
                    return i;
                }
            }
            // -1 tells ExtractUrlOpenParameter that the name is absent.
            return -1;
        }

        private static Dictionary<string, string> ParseQueryString(string query)
        {
            // Text up to and including the first '?' is dropped. With no '?', IndexOf gives -1 and
            // the whole string is used.
            string[] values = query.Substring(query.IndexOf("?", StringComparison.Ordinal) + 1).Split('&');

            Dictionary<string, string> returnValues = new Dictionary<string, string>();

            foreach (string value in values)
            {
                string[] tempValues = value.Split('=');
                // Entries with no '=' or with more than one are dropped. Keys are upper-cased to
                // match GetParameter's lookups, so "Session" and "SESSION" are the same key, and a
                // key given twice makes Add throw an ArgumentException.
                if (tempValues.Length == 2)
                {
                    returnValues.Add(tempValues[0].ToUpper(), tempValues[1]);
                }
            }

            return returnValues;
        }

        private static ProtocolHandlerResult ParseUri(string value)
        {
            // bail-out when the value isn't set
            if (string.IsNullOrEmpty(value))
                return null;

            // A link whose '?' is itself encoded is decoded whole first; otherwise values are
            // decoded one by one after splitting. Backslashes and spaces are then escaped so
            // that Uri.IsWellFormedUriString accepts it.
            if (value.IndexOf('?') < 0)
                value = HtmlUtils.UrlDecode(value);

            value = value.TrimEnd('/');
            value = value.Replace(@"\", "%5C");
            value = value.Replace(" ", "%20");

            // Strips the quotes, plain or still encoded as %22, around Filter="...". This runs after
            // the space escape, so Filter="a b" becomes Filter=a%20b, and GetParameter later
            // decodes it back to "a b".
            const string filterPattern = "Filter=(\"|%22)((?!\"|%22).)*(\"|%22)";
            // tmp is the first Filter match with its quotes removed, and every match is replaced
            // by it; Filter="web" becomes Filter=web. With no match, tmp is empty, nothing is
            // replaced and value stays unchanged.
            var tmp = Regex.Match(value, filterPattern).ToString().Replace("\"", string.Empty).Replace("%22", string.Empty);
            value = Regex.Replace(value, filterPattern, tmp);
                
            // Anything that is not a well-formed absolute URI yields null, so Process does nothing
            // with it.
            if (!Uri.IsWellFormedUriString(value, UriKind.Absolute))
                return null;

            Uri uri = new Uri(value);
            Dictionary<string, string> parameters = ParseQueryString(uri.Query);
            // Zero marks "no action". A host not listed in the switch leaves it at 0, and the
            // method then returns null.
            ProtocolHandlerAction action = 0;

            string protocol = uri.Host.ToUpperInvariant();

            // The token marker and its position are found before the switch, but they are used
            // only in the Dropbox case.
            string codeGUID = protocol == "DROPBOXLOGIN" ? "access_token=" : "?code=";
            string uriString = uri.ToString();
            int codeIndex = uri.ToString().IndexOf(codeGUID, StringComparison.Ordinal);

            switch (protocol)
            {
                // This host yields no result and no action.
                case "TELDEDEXLOGIN":
                    return null;
                case "DROPBOXLOGIN":
                {
                    if (codeIndex < 0)
                        return null;

                    // The token runs from after "access_token=" up to the next '&'. The state is
                    // cut the same way after "state=".
                    string subCode = uriString.Substring(codeIndex + codeGUID.Length);
                    subCode = subCode.Substring(0, subCode.IndexOf("&", StringComparison.Ordinal));

                    codeGUID = "state=";
                    codeIndex = uri.ToString().IndexOf(codeGUID, StringComparison.Ordinal);
                    string state = uriString.Substring(codeIndex + codeGUID.Length);
                    state = state.Substring(0, state.IndexOf("&", StringComparison.Ordinal));

                    // A state that differs from the one DropBoxManager holds is logged and the
                    // token is dropped, while a matching state stores the token. Both paths return
                    // null, so Process opens nothing.
                    if (state != DropBoxManager.OAuth2State)
                    {
                        LogManager.LogSilentError("Dropbox - Received OAuth state differs from the requests state", true);
                        return null;
                    }

                    DropBoxManager.DropboxAccessToken = subCode;

                    return null;
                }
                case "OPEN":
                    action = ProtocolHandlerAction.Open;
                    break;
                case "FIND":
                    action = ProtocolHandlerAction.Find;
                    break;
                case "VIEW":
                    action = ProtocolHandlerAction.View;
                    break;
                case "EDIT":
                    action = ProtocolHandlerAction.Edit;
                    break;
                case "SELECT":
                    action = ProtocolHandlerAction.Select;
                    break;
            }

            if (action == 0)
                return null;


            ProtocolHandlerResult results = new ProtocolHandlerResult();

            results.Action = action;

            // The DataSource value is a DBID, as GenerateUri writes it, and is turned into a data
            // source ID here.
            results.DataSourceID = DataSourceManager.FindDataSourceIDByDBID(GetParameter(parameters, "DATASOURCE"));
            results.Department = GetParameter(parameters, "DEPARTMENT");
            results.Repository = GetParameter(parameters, "REPOSITORY");
            results.ConnectionID = GetParameter(parameters, "SESSION");
            results.CredentialID = GetParameter(parameters, "CREDENTIAL");
            results.DynamicCredentialID = GetParameter(parameters, "DYNAMICCREDENTIAL");
            results.TemplateID = GetParameter(parameters, "TEMPLATE");
            results.RDGateway = GetParameter(parameters, "RDGATEWAY");

            // HOST wins, and HOSTNAME is read only when HOST is missing or empty.
            results.HostName = GetParameter(parameters, "HOST");
            if (string.IsNullOrEmpty(results.HostName))
                results.HostName = GetParameter(parameters, "HOSTNAME");

            results.PortText = GetParameter(parameters, "PORT");
            results.UserName = GetParameter(parameters, "USERNAME");
            results.Domain = GetParameter(parameters, "DOMAIN");

            // The password is turned into a SecureString right after it is decoded.
            results.Password = GetParameter(parameters, "PASSWORD").ToSecureString();
            results.TabPage = GetParameter(parameters, "TABPAGE");

            results.CustomField1 = GetParameter(parameters, "CUSTOMFIELD1");
            results.CustomField2 = GetParameter(parameters, "CUSTOMFIELD2");
            results.CustomField3 = GetParameter(parameters, "CUSTOMFIELD3");
            results.CustomField4 = GetParameter(parameters, "CUSTOMFIELD4");
            results.CustomField5 = GetParameter(parameters, "CUSTOMFIELD5");

            // Allow the 'parameters' entry to also be 'tabTitle' to give the most flexibility
            results.TabTitle = GetParameter(parameters, "TITLE");
            // TABTITLE, when present and not empty, overrides TITLE.
            var tabTitle = GetParameter(parameters, "TABTITLE");
            if (!string.IsNullOrEmpty(tabTitle))
                results.TabTitle = tabTitle;

            results.Filter = GetParameter(parameters, "FILTER");

            return results;
        }
    }
}
