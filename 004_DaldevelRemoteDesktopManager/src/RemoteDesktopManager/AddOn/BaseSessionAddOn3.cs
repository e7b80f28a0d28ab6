using System;
using System.Diagnostics;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// Base of the session add-ons. An add-on gives its ID, name and description and overrides
    /// what it supports; the rest keeps these defaults: no images (the generic add-on image is
    /// shown), nothing supported, and settings that have no host or credentials, so the Set
    /// methods return the properties unchanged.
    /// </summary>
    public abstract class BaseSessionAddOn3 : ISessionAddOn3
    {
        public abstract string AddOnDescription { get; }

        public abstract Guid AddOnID { get; }

        /// <summary>
        /// Nothing to do after a session closes, unless the add-on overrides it.
        /// </summary>
        public virtual void AfterClose(string properties)
        {
        }

        public virtual string AddOnVersion => GetType().Assembly.GetName().Version.ToString();

        public virtual SessionAddOnConnectionCategory ConnectionCategory => SessionAddOnConnectionCategory.Remote;

        public virtual string[] Keywords => new string[0];

        public virtual IImage LargeImage => null;

        public abstract string Name { get; }

        public virtual IOpenedProcessAction[] OpenedProcessActions => new IOpenedProcessAction[0];

        public virtual ISessionAction[] SessionActions => new ISessionAction[0];

        public virtual IImage SmallImage => null;

        public virtual bool SupportBatchEdit => false;

        public virtual bool SupportCredentialRepository => false;

        public virtual bool SupportCredentials => false;

        public virtual bool SupportEmbedded => false;

        public virtual bool SupportExternal => false;

        public virtual ConnectionLogCloseMode SupportLogCloseEmbedded => ConnectionLogCloseMode.None;

        public virtual ConnectionLogCloseMode SupportLogCloseExternal => ConnectionLogCloseMode.None;

        public virtual bool SupportPreConnect => false;

        public virtual bool SupportReconnect => false;

        /// <summary>
        /// Starts the session outside the application; null when the add-on has no external mode.
        /// </summary>
        public virtual Process ConnectExternal(string parameters)
        {
            return null;
        }

        /// <summary>
        /// The editor of the add-on's settings; null when it has none.
        /// </summary>
        public virtual ISessionEditorUserControl CreateEditor()
        {
            return null;
        }

        /// <summary>
        /// The view of an embedded session; null when the add-on has none.
        /// </summary>
        public virtual IEmbeddedSessionUserControl CreateEmbeddedFrame(string parameters)
        {
            return null;
        }

        public virtual string GetHost(string properties)
        {
            return string.Empty;
        }

        public virtual Process[] GetOpenedConnections()
        {
            return new Process[0];
        }

        public virtual string SetDomain(string properties, string domain)
        {
            return properties;
        }

        public virtual string SetHost(string properties, string host)
        {
            return properties;
        }

        public virtual string SetPassword(string properties, string password)
        {
            return properties;
        }

        public virtual string SetUserName(string properties, string userName)
        {
            return properties;
        }
    }
}
