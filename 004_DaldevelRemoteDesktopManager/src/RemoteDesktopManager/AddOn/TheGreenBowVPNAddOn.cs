/*
 * Registers a VPN type by identifier, display name and images. Every other member returns a fixed
 * result and ignores its arguments: the static path properties return empty strings,
 * GetConnections returns a new empty list, Close returns true and Open returns null.
 */
using System;
using System.Collections.Generic;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace RemoteDesktopManager.AddOn
{
    public class TheGreenBowVPNAddOn : BaseVPNAddOn3
    {
        public const string ADDON_ID = "{8EF45E41-D957-43a9-9B12-07EB6C07665F}";
        private const string APPLICATION_NAME = "TheGreenBow IPSEC VPN Client";

        public static string ApplicationPath
        {
            get { return String.Empty; }
        }

        public static string InstallationPath
        {
            get { return String.Empty; }
        }

        public static string TempConnectionPath
        {
            get { return String.Empty; }
        }

        public static string TempFileName
        {
            get { return String.Empty; }
        }

        public override string AddOnDescription
        {
            get { return "TheGreenBow IPSEC VPN Client AddOn"; }
        }

        public override Guid AddOnID
        {
            get { return new Guid(ADDON_ID); }
        }

        public override IImage LargeImage
        {
            get { return ImageResources.VPNTheGreenBowVPNLarge; }
        }

        public override string Name
        {
            get { return APPLICATION_NAME; }
        }

        public override IImage SmallImage
        {
            get { return ImageResources.VPNTheGreenBowVPNSmall; }
        }

        /// <summary>
        /// Both arguments are ignored; each call returns a new empty list that the caller may
        /// modify.
        /// </summary>
        public static List<string> GetConnections(string encryptedPassword, bool forceRefresh)
        {
            return new List<string>();
        }

        public override bool Close(string vpnName, string properties)
        {
            return true;
        }

        /// <summary>
        /// Callers receive null rather than a VPNOpenResult, so any use of the result needs a null
        /// check.
        /// </summary>
        public override VPNOpenResult Open(string properties)
        {
            return null;
        }
    }
}
