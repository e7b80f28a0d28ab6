/*
 * Gathers string constants for talking to a ScreenConnect server. These are the three session
 * collection names, relative Service.ashx endpoint paths, extension paths, short property keys
 * read from session JSON, form field names for the login pages, and regex patterns used on version
 * 5 responses. The user agent is the one computed value.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using System;

namespace Daldevel.RemoteDesktopManager.Business.Helpers.ScreenConnect
{
    public class ScreenConnectConsts
    {
        public const string CollectionMachines = "All Machines";
        public const string CollectionMeetings = "All Meetings";
        public const string CollectionSessions = "All Sessions";

        /// <summary>
        /// Matches from the opening {"n":" through the collection name and the "st" key plus a
        /// digit; it has no capture group.
        /// </summary>
        public const string CollectionsV5Regex = "{\"n\":\".+?\",\"st\":\\d+?";

        public const string CreateSession = "Service.ashx/CreateSession";
        public const string CreateSessionEmail = "Service.ashx/CreateSessionEmail";

        public const string ExtensionPath = "App_Extensions/1b088c99-69bd-43e6-8176-14a3a9af0552";
        public const string ExtensionPathOld = "App_Extensions/a161d6cf-0141-4280-a97c-b84c23e0b3da";
        public const string GetGroups = "Service.ashx/GetGroups";
        public const string GetHostSessionInfo = "Service.ashx/GetHostSessionInfo";
        public const string GetInstallerUrl = "Service.ashx/GetInstallerUrl";

        /// <summary>
        /// Group 1 captures each Name value, so "Name":"Support" yields Support; the lazy .*? stops
        /// at the first following quote.
        /// </summary>
        public const string GroupsV5Regex = "\"Name\":\"(.*?)\"";

        /// <summary>
        /// Keys below are property names in session JSON as read by ScreenConnectSession;
        /// SessionID, SessionName, SessionNameV4 and SessionToken are read from inside the
        /// LaunchParameter object, the connected flags and Host from the top level.
        /// </summary>
        public const string GuestConnected = "gcc";
        public const string Host = "h";
        public const string HostConnected = "hcc";

        public const string Key = "k";
        public const string LaunchParameter = "clp";
        /// <summary>
        /// Form field names for the server's login page, with separate V4 variants.
        /// </summary>
        public const string LoginPasswordKey = "ctl00$Main$loginPanel$Password";
        public const string LoginPasswordKeyV4 = "ctl00$Main$passwordBox";
        public const string LoginUserNameKey = "ctl00$Main$loginPanel$UserName";
        public const string LoginUserNameKeyV4 = "ctl00$Main$userNameBox";
        public const string OTPKeyV5 = "ctl00$Main$oneTimePasswordBox";
        public const string Port = "p";
        public const string ProcessNameWindowsClient = "ScreenConnect";
        public const string SendEmail = "Service.ashx/SendEmail";
        public const string ServerName = "a";
        public const string SessionID = "s";
        public const string SessionName = "t";
        public const string SessionNameV4 = "i";
        public const string SessionSummary = "sss";
        public const string SessionToken = "n";

        /// <summary>
        /// Built once when the type is first used, from application name, assembly version, runtime
        /// version and OS string; ToString(4) prints all four runtime version parts.
        /// </summary>
        public static readonly string UserAgent = $"{ApplicationService.ApplicationName} {SystemService.AssemblyVersion} (.NET {Environment.Version.ToString(4)}; {Environment.OSVersion.VersionString})";

    }
}
