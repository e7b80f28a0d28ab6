using System;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// What the command line or an rdm:// link asked to open once the application has started:
    /// the data source and entries, the values for a quick connect (host, port, credentials,
    /// template) and the tab to open them in.
    /// </summary>
    public static class AutoOpenManager
    {
        public static ProtocolHandlerAction Action { get; set; }

        /// <summary>
        /// The application closes once the entries are opened.
        /// </summary>
        public static bool Close { get; set; }

        public static bool CloseOnDisconnnect { get; set; }

        public static Connection Connection { get; set; }

        public static Guid[] ConnectionIDs { get; set; }

        public static string CredentialID { get; set; }

        public static string CustomField1 { get; set; }

        public static string CustomField2 { get; set; }

        public static string CustomField3 { get; set; }

        public static string CustomField4 { get; set; }

        public static string CustomField5 { get; set; }

        public static Guid? DataSourceID { get; set; }

        public static string Department { get; set; }

        public static string Domain { get; set; }

        public static string DynamicCredentialID { get; set; }

        public static string Filter { get; set; }

        public static string HostName { get; set; }

        /// <summary>
        /// Entries given with the main one (linked entries), found by their ID as if they were in
        /// the data source.
        /// </summary>
        public static Connection[] LinkedConnections { get; set; }

        public static SecureString Password { get; set; }

        public static string PortText { get; set; }

        public static string RDGateway { get; set; }

        public static string Repository { get; set; }

        public static string TabPageText { get; set; }

        public static string TabTitle { get; set; }

        public static string TemplateID { get; set; }

        public static string UserName { get; set; }
    }
}
