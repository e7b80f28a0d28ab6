/*
 * Opens a local folder in the system file browser by running the open command, with session
 * settings parsed from XML through WindowsExplorerConfiguration. ConnectExternal falls back to the
 * user's Personal folder when remote access is requested or the configured folder is missing. Each
 * Get and Set method parses the XML and reads or changes one field. The setters return new XML for
 * the caller to store.
 */
using System;
using System.Diagnostics;
using System.IO;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace RemoteDesktopManager.AddOn.WindowsExplorerAddOn
{
    public class WindowsExplorerAddOn : BaseSessionAddOn4
    {
        public const string ADDON_ID = "{2B657353-30DC-411a-891D-8874E457F35F}";

        public override string AddOnDescription
        {
            get { return "File Explorer AddOn"; }
        }

        public override Guid AddOnID
        {
            get { return new Guid(ADDON_ID); }
        }

        public override string[] Keywords
        {
            get { return new string[] { "Windows" }; }
        }

        public override IImage LargeImage
        {
            get { return ImageResources.SessionExplorerLarge; }
        }

        public override string Name
        {
            get { return "File Explorer"; }
        }

        public override IImage SmallImage
        {
            get { return ImageResources.SessionExplorerSmall; }
        }

        public override bool SupportCredentialRepository
        {
            get { return true; }
        }

        public override bool SupportCredentials
        {
            get { return true; }
        }

        public override bool SupportEmbedded
        {
            get { return true; }
        }

        /// <summary>
        /// Wraps str in quote on both sides without escaping: QuoteString("a b") yields a b in
        /// double quotes, and a quote already inside str is left as is.
        /// </summary>
        public static string QuoteString(string str, string quote)
        {
            return quote + str + quote;
        }

        public static string QuoteString(string str)
        {
            return WindowsExplorerAddOn.QuoteString(str, "\"");
        }


        public override Process ConnectExternal(string parameters)
        {
            var windowsExplorerConfiguration = WindowsExplorerConfiguration.FromXml(parameters);
            // Remote folders are not handled: the user sees a not-supported message, then the
            // Personal folder opens instead.
            if (windowsExplorerConfiguration.UseRemote)
            {
                UIService.ShowMessage(UIResources.lblFeatureNotSupported);
                return Process.Start("open", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }

            // A missing or null folder silently opens the Personal folder, because
            // Directory.Exists returns false in both cases.
            if (!Directory.Exists(windowsExplorerConfiguration.Folder))
            {
                return Process.Start("open", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }

            // Quoting keeps a folder path that contains spaces as one argument to open.
            var args = WindowsExplorerAddOn.QuoteString(windowsExplorerConfiguration.Folder);
            return Process.Start("open", args);
        }

        public override IEmbeddedSessionUserControl CreateEmbeddedFrame(string parameters)
        {
            return base.CreateEmbeddedFrame(parameters);
        }

        public override ISessionEditorUserControl CreateEditor()
        {
            // Editor requests throw PlatformNotSupportedException.
            throw new PlatformNotSupportedException();
        }

        public override string GetDomain(string parameters)
        {
            return WindowsExplorerConfiguration.FromXml(parameters).Domain;
        }

        public override string GetHost(string parameters)
        {
            return WindowsExplorerConfiguration.FromXml(parameters).Host;
        }

        public override string GetPassword(string parameters)
        {
            return WindowsExplorerConfiguration.FromXml(parameters).Password;
        }

        public override string GetUserName(string parameters)
        {
            return WindowsExplorerConfiguration.FromXml(parameters).UserName;
        }

        public override string SetDomain(string parameters, string domain)
        {
            WindowsExplorerConfiguration conf = WindowsExplorerConfiguration.FromXml(parameters);
            conf.Domain = domain;
            return conf.ToXml();
        }

        /// <summary>
        /// Stores the value into Folder, the field that ConnectExternal opens.
        /// </summary>
        public override string SetHost(string parameters, string host)
        {
            WindowsExplorerConfiguration conf = WindowsExplorerConfiguration.FromXml(parameters);
            conf.Folder = host;
            return conf.ToXml();
        }

        /// <summary>
        /// Parses the XML, sets only Password and returns new XML; the input string is left
        /// unchanged.
        /// </summary>
        public override string SetPassword(string parameters, string password)
        {
            WindowsExplorerConfiguration conf = WindowsExplorerConfiguration.FromXml(parameters);
            conf.Password = password;
            return conf.ToXml();
        }

        public override string SetUserName(string parameters, string userName)
        {
            WindowsExplorerConfiguration conf = WindowsExplorerConfiguration.FromXml(parameters);
            conf.UserName = userName;
            return conf.ToXml();
        }
    }
}
