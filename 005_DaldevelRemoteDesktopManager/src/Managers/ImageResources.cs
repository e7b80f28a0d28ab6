namespace Daldevel.RemoteDesktopManager.Managers
{
    using System.Collections.Generic;
    using Color = Daldevel.Drawing.Color;
    using Image = Daldevel.Drawing.Image;

    /// <summary>
    /// The program's images by name, in three sizes. The image files are not shipped: every name
    /// but the few that the icon theme draws resolves to a blank (transparent) placeholder of the
    /// asked size, made once and cached. Svg images are blank svg documents of the asked size,
    /// turned into images by SvgConverterService when one is set.
    /// </summary>
    public static class ImageResources
    {
        public const int SmallSize = 16;
        public const int MediumSize = 24;
        public const int LargeSize = 32;

        private static readonly Dictionary<string, Image> images = new Dictionary<string, Image>();

        // The few names that the GTK icon theme draws (the file explorer's folders and files).
        private static readonly Dictionary<string, string> themeIcons = new Dictionary<string, string> { ["GroupFolder"] = "folder", ["RibbonDocument"] = "text-x-generic" };

        public static ISvgConverterService SvgConverterService { get; set; }

        public static Image ApplicationLarge => GetLargeImage("Application");
        public static Image ApplicationSmall => GetSmallImage("Application");
        public static Image BatchActionAutomaticAutofillWebLarge => GetLargeImage("BatchActionAutomaticAutofillWeb");
        public static Image BatchActionAutomaticAutofillWebSmall => GetSmallImage("BatchActionAutomaticAutofillWeb");
        public static Image CheckOutGreenOverlaySmall => GetSmallImage("CheckOutGreenOverlay");
        public static Image CheckOutRedOverlaySmall => GetSmallImage("CheckOutRedOverlay");
        public static Image ContactDefaultLarge => GetLargeImage("ContactDefault");
        public static Image ContactDefaultSmall => GetSmallImage("ContactDefault");
        public static Image CredentialBitwardenLarge => GetLargeImage("CredentialBitwarden");
        public static Image CredentialCyberArkSmall => GetSmallImage("CredentialCyberArk");
        public static Image CredentialDefaultLarge => GetLargeImage("CredentialDefault");
        public static Image CredentialDefaultSmall => GetSmallImage("CredentialDefault");
        public static Image CredentialKasperskyLarge => GetLargeImage("CredentialKaspersky");
        public static Image CredentialKeeperSmall => GetSmallImage("CredentialKeeper");
        public static Image CredentialOnePasswordLarge => GetLargeImage("CredentialOnePassword");
        public static Image CredentialPMProSmall => GetSmallImage("CredentialPMPro");
        public static Image CredentialPasswordstateSmall => GetSmallImage("CredentialPasswordstate");
        public static Image CredentialTeampassSmall => GetSmallImage("CredentialTeampass");
        public static Image DashboardAzureLarge => GetLargeImage("DashboardAzure");
        public static Image DashboardDODLarge => GetLargeImage("DashboardDOD");
        public static Image DashboardDPSLarge => GetLargeImage("DashboardDPS");
        public static Image DashboardDataSourcesLarge => GetLargeImage("DashboardDataSources");
        public static Image DashboardDropBoxLarge => GetLargeImage("DashboardDropBox");
        public static Image DashboardDuoLarge => GetLargeImage("DashboardDuo");
        public static Image DashboardFtpLarge => GetLargeImage("DashboardFtp");
        public static Image DashboardGoogleAuthenticatorLarge => GetLargeImage("DashboardGoogleAuthenticator");
        public static Image DashboardKeepassLarge => GetLargeImage("DashboardKeepass");
        public static Image DashboardKeeperLarge => GetLargeImage("DashboardKeeper");
        public static Image DashboardMailLarge => GetLargeImage("DashboardMail");
        public static Image DashboardMariaDBLarge => GetLargeImage("DashboardMariaDB");
        public static Image DashboardMicrosoftAuthenticatorLarge => GetLargeImage("DashboardMicrosoftAuthenticator");
        public static Image DashboardMySQLLarge => GetLargeImage("DashboardMySQL");
        public static Image DashboardSFtpLarge => GetLargeImage("DashboardSFtp");
        public static Image DashboardSQLServerLarge => GetLargeImage("DashboardSQLServer");
        public static Image DashboardSQLiteLarge => GetLargeImage("DashboardSQLite");
        public static Image DashboardSessionLarge => GetLargeImage("DashboardSession");
        public static Image DashboardSessionSmall => GetSmallImage("DashboardSession");
        public static Image DashboardRDMOLarge => GetLargeImage("DashboardRDMO");
        public static Image DashboardWebDavLarge => GetLargeImage("DashboardWebDav");
        public static Image DashboardWebLarge => GetLargeImage("DashboardWeb");
        public static Image DashboardXmlLarge => GetLargeImage("DashboardXml");
        public static Image DashboardYubikeyLarge => GetLargeImage("DashboardYubikey");
        public static Image DataEntryAccountLarge => GetLargeImage("DataEntryAccount");
        public static Image DataEntryAccountSmall => GetSmallImage("DataEntryAccount");
        public static Image DataEntryCreditCardSmall => GetSmallImage("DataEntryCreditCard");
        public static Image DataEntrySerialSmall => GetSmallImage("DataEntrySerial");
        public static Image DataEntryWebSmall => GetSmallImage("DataEntryWeb");
        public static Image DataSourceAzureLarge => GetLargeImage("DataSourceAzure");
        public static Image DataSourceAzureSmall => GetSmallImage("DataSourceAzure");
        public static Image DataSourceDODLarge => GetLargeImage("DataSourceDOD");
        public static Image DataSourceDODSmall => GetSmallImage("DataSourceDOD");
        public static Image DataSourceDPSLarge => GetLargeImage("DataSourceDPS");
        public static Image DataSourceDPSSmall => GetSmallImage("DataSourceDPS");
        public static Image DataSourceDropBoxLarge => GetLargeImage("DataSourceDropBox");
        public static Image DataSourceDropBoxSmall => GetSmallImage("DataSourceDropBox");
        public static Image DataSourceFtpLarge => GetLargeImage("DataSourceFtp");
        public static Image DataSourceFtpSmall => GetSmallImage("DataSourceFtp");
        public static Image DataSourceMariaDBLarge => GetLargeImage("DataSourceMariaDB");
        public static Image DataSourceMariaDBSmall => GetSmallImage("DataSourceMariaDB");
        public static Image DataSourceRDMOLarge => GetLargeImage("DataSourceRDMO");
        public static Image DataSourceRDMOSmall => GetSmallImage("DataSourceRDMO");
        public static Image DataSourceMySQLLarge => GetLargeImage("DataSourceMySQL");
        public static Image DataSourceMySQLSmall => GetSmallImage("DataSourceMySQL");
        public static Image DataSourceS3Large => GetLargeImage("DataSourceS3");
        public static Image DataSourceS3Small => GetSmallImage("DataSourceS3");
        public static Image DataSourceSQLServerLarge => GetLargeImage("DataSourceSQLServer");
        public static Image DataSourceSQLServerSmall => GetSmallImage("DataSourceSQLServer");
        public static Image DataSourceSQLiteLarge => GetLargeImage("DataSourceSQLite");
        public static Image DataSourceSQLiteSmall => GetSmallImage("DataSourceSQLite");
        public static Image DataSourceWebDavLarge => GetLargeImage("DataSourceWebDav");
        public static Image DataSourceWebDavSmall => GetSmallImage("DataSourceWebDav");
        public static Image DataSourceWebLarge => GetLargeImage("DataSourceWeb");
        public static Image DataSourceWebSmall => GetSmallImage("DataSourceWeb");
        public static Image DataSourceXMLLarge => GetLargeImage("DataSourceXML");
        public static Image DataSourceXMLSmall => GetSmallImage("DataSourceXML");
        public static Image DocumentDefaultLarge => GetLargeImage("DocumentDefault");
        public static Image DocumentDefaultSmall => GetSmallImage("DocumentDefault");
        public static Image DocumentOfficeLarge => GetLargeImage("DocumentOffice");
        public static Image DocumentOfficeSmall => GetSmallImage("DocumentOffice");
        public static Image DocumentPDFLarge => GetLargeImage("DocumentPDF");
        public static Image DocumentPDFSmall => GetSmallImage("DocumentPDF");
        public static Image DocumentVisioLarge => GetLargeImage("DocumentVisio");
        public static Image DocumentVisioSmall => GetSmallImage("DocumentVisio");
        public static Image FavoriteBothOverlaySmall => GetSmallImage("FavoriteBothOverlay");
        public static Image FavoriteLocalOverlaySmall => GetSmallImage("FavoriteLocalOverlay");
        public static Image FavoriteOverlaySmall => GetSmallImage("FavoriteOverlay");
        public static Image GroupFolderLarge => GetLargeImage("GroupFolder");
        public static Image GroupFolderSmall => GetSmallImage("GroupFolder");
        public static Image GroupRootLarge => GetLargeImage("GroupRoot");
        public static Image GroupRootSmall => GetSmallImage("GroupRoot");
        public static Image MacroScriptSessionToolLarge => GetLargeImage("MacroScriptSessionTool");
        public static Image MacroScriptSessionToolSmall => GetSmallImage("MacroScriptSessionTool");
        public static Image NavAllSmall => GetSmallImage("NavAll");
        public static Image NavDataSourcesSmall => GetSmallImage("NavDataSources");
        public static Image NavDocumentSmall => GetSmallImage("NavDocument");
        public static Image NavFavoritesSmall => GetSmallImage("NavFavorites");
        public static Image RibbonAddLarge => GetLargeImage("RibbonAdd");
        public static Image RibbonAddSmall => GetSmallImage("RibbonAdd");
        public static Image RibbonAllEntriesLarge => GetLargeImage("RibbonAllEntries");
        public static Image RibbonChangePasswordLarge => GetLargeImage("RibbonChangePassword");
        public static Image RibbonCheckInLarge => GetLargeImage("RibbonCheckIn");
        public static Image RibbonCheckInSmall => GetSmallImage("RibbonCheckIn");
        public static Image RibbonCheckOutLarge => GetLargeImage("RibbonCheckOut");
        public static Image RibbonCheckOutSmall => GetSmallImage("RibbonCheckOut");
        public static Image RibbonCommandLineSmall => GetSmallImage("RibbonCommandLine");
        public static Image RibbonConnectLarge => GetLargeImage("RibbonConnect");
        public static Image RibbonContactLarge => GetLargeImage("RibbonContact");
        public static Image RibbonConvertCredentialsLarge => GetLargeImage("RibbonConvertCredentials");
        public static Image RibbonConvertCredentialsSmall => GetSmallImage("RibbonConvertCredentials");
        public static Image RibbonConvertDataEntryLarge => GetLargeImage("RibbonConvertDataEntry");
        public static Image RibbonConvertDataEntrySmall => GetSmallImage("RibbonConvertDataEntry");
        public static Image RibbonConvertWebLarge => GetLargeImage("RibbonConvertWeb");
        public static Image RibbonConvertWebSmall => GetSmallImage("RibbonConvertWeb");
        public static Image RibbonCopyDomainLarge => GetLargeImage("RibbonCopyDomain");
        public static Image RibbonCopyPasswordLarge => GetLargeImage("RibbonCopyPassword");
        public static Image RibbonCopySmall => GetSmallImage("RibbonCopy");
        public static Image RibbonCopyUserNameLarge => GetLargeImage("RibbonCopyUserName");
        public static Image RibbonCopyUserNamePasswordLarge => GetLargeImage("RibbonCopyUserNamePassword");
        public static Image RibbonCredentialsLarge => GetLargeImage("RibbonCredentials");
        public static Image RibbonCredentialsSmall => GetSmallImage("RibbonCredentials");
        public static Image RibbonDashboardSmall => GetSmallImage("RibbonDashboard");
        public static Image RibbonDataEntryLarge => GetLargeImage("RibbonDataEntry");
        public static Image RibbonDataSourceSettingsLarge => GetLargeImage("RibbonDataSourceSettings");
        public static Image RibbonDataSourcesLarge => GetLargeImage("RibbonDataSources");
        public static Image RibbonDeleteSmall => GetSmallImage("RibbonDelete");
        public static Image RibbonDisconnectLarge => GetLargeImage("RibbonDisconnect");
        public static Image RibbonDocumentLarge => GetLargeImage("RibbonDocument");
        public static Image RibbonDocumentSmall => GetSmallImage("RibbonDocument");
        public static Image RibbonEditBatchLarge => GetLargeImage("RibbonEditBatch");
        public static Image RibbonEditLarge => GetLargeImage("RibbonEdit");
        public static Image RibbonEditSmall => GetSmallImage("RibbonEdit");
        public static Image RibbonExecuteMacroLarge => GetLargeImage("RibbonExecuteMacro");
        public static Image RibbonExtractContactLarge => GetLargeImage("RibbonExtractContact");
        public static Image RibbonExtractContactSmall => GetSmallImage("RibbonExtractContact");
        public static Image RibbonExtractCredentialsLarge => GetLargeImage("RibbonExtractCredentials");
        public static Image RibbonExtractCredentialsSmall => GetSmallImage("RibbonExtractCredentials");
        public static Image RibbonExtractVPNLarge => GetLargeImage("RibbonExtractVPN");
        public static Image RibbonExtractVPNSmall => GetSmallImage("RibbonExtractVPN");
        public static Image RibbonFavoritesSmall => GetSmallImage("RibbonFavorites");
        public static Image RibbonFolderSmall => GetSmallImage("RibbonFolder");
        public static Image RibbonGoOfflineLarge => GetLargeImage("RibbonGoOffline");
        public static Image RibbonGroupLarge => GetLargeImage("RibbonGroup");
        public static Image RibbonGroupSmall => GetSmallImage("RibbonGroup");
        public static Image RibbonImportLarge => GetLargeImage("RibbonImport");
        public static Image RibbonImportSmall => GetSmallImage("RibbonImport");
        public static Image RibbonInformationLarge => GetLargeImage("RibbonInformation");
        public static Image RibbonInformationSmall => GetSmallImage("RibbonInformation");
        public static Image RibbonLockLarge => GetLargeImage("RibbonLock");
        public static Image RibbonLockSmall => GetSmallImage("RibbonLock");
        public static Image RibbonNotificationSmall => GetSmallImage("RibbonNotification");
        public static Image RibbonPasswordGeneratorLarge => GetLargeImage("RibbonPasswordGenerator");
        public static Image RibbonPasswordGeneratorSmall => GetSmallImage("RibbonPasswordGenerator");
        public static Image RibbonRDMOBackupExecuteLarge => GetLargeImage("RibbonRDMOBackupExecute");
        public static Image RibbonRDMOBackupLarge => GetLargeImage("RibbonRDMOBackup");
        public static Image RibbonRDMOBackupSmall => GetSmallImage("RibbonRDMOBackup");
        public static Image RibbonRDPLarge => GetLargeImage("RibbonRDP");
        public static Image RibbonRefactorParentLarge => GetLargeImage("RibbonRefactorParent");
        public static Image RibbonRefactorParentSmall => GetSmallImage("RibbonRefactorParent");
        public static Image RibbonRefactorTemplateLarge => GetLargeImage("RibbonRefactorTemplate");
        public static Image RibbonRefactorTemplateSmall => GetSmallImage("RibbonRefactorTemplate");
        public static Image RibbonRefactorTypeLarge => GetLargeImage("RibbonRefactorType");
        public static Image RibbonRefactorTypeSmall => GetSmallImage("RibbonRefactorType");
        public static Image RibbonRefactorUnParentLarge => GetLargeImage("RibbonRefactorUnParent");
        public static Image RibbonRefreshSmall => GetSmallImage("RibbonRefresh");
        public static Image RibbonReportLarge => GetLargeImage("RibbonReport");
        public static Image RibbonReportSmall => GetSmallImage("RibbonReport");
        public static Image RibbonRepositoryLarge => GetLargeImage("RibbonRepository");
        public static Image RibbonRepositorySmall => GetSmallImage("RibbonRepository");
        public static Image RibbonResetSearchSmall => GetSmallImage("RibbonResetSearch");
        public static Image RibbonS3Large => GetLargeImage("RibbonS3");
        public static Image RibbonSaveAsLarge => GetLargeImage("RibbonSaveAs");
        public static Image RibbonSaveSmall => GetSmallImage("RibbonSave");
        public static Image RibbonSecurityProviderLarge => GetLargeImage("RibbonSecurityProvider");
        public static Image RibbonSessionLarge => GetLargeImage("RibbonSession");
        public static Image RibbonSessionToolLarge => GetLargeImage("RibbonSessionTool");
        public static Image RibbonStatusLarge => GetLargeImage("RibbonStatus");
        public static Image RibbonStatusSmall => GetSmallImage("RibbonStatus");
        public static Image RibbonStopLarge => GetLargeImage("RibbonStop");
        public static Image RibbonSyncLarge => GetLargeImage("RibbonSync");
        public static Image RibbonTVPlaySmall => GetSmallImage("RibbonTVPlay");
        public static Image RibbonTVStopSmall => GetSmallImage("RibbonTVStop");
        public static Image RibbonTemplateGroupLarge => GetLargeImage("RibbonTemplateGroup");
        public static Image RibbonTemplateGroupSmall => GetSmallImage("RibbonTemplateGroup");
        public static Image RibbonThumbnailsSmall => GetSmallImage("RibbonThumbnails");
        public static Image RibbonTrashSmall => GetSmallImage("RibbonTrash");
        public static Image RibbonTwoFactorLarge => GetLargeImage("RibbonTwoFactor");
        public static Image RibbonUnlockSmall => GetSmallImage("RibbonUnlock");
        public static Image RibbonUpdateDocumentLarge => GetLargeImage("RibbonUpdateDocument");
        public static Image RibbonVPNLarge => GetLargeImage("RibbonVPN");
        public static Image RibbonViewApplicationLogSmall => GetSmallImage("RibbonViewApplicationLog");
        public static Image RibbonViewLarge => GetLargeImage("RibbonView");
        public static Image RibbonViewPasswordLarge => GetLargeImage("RibbonViewPassword");
        public static Image RibbonViewPasswordSmall => GetSmallImage("RibbonViewPassword");
        public static Image RibbonViewSmall => GetSmallImage("RibbonView");
        public static Image RibbonWebLarge => GetLargeImage("RibbonWeb");
        public static Image SectionHardwareSmall => GetSmallImage("SectionHardware");
        public static Image SectionInformationSmall => GetSmallImage("SectionInformation");
        public static Image SessionAddOnLarge => GetLargeImage("SessionAddOn");
        public static Image SessionAddOnSmall => GetSmallImage("SessionAddOn");
        public static Image SessionAppleRemoteDesktopSmall => GetSmallImage("SessionAppleRemoteDesktop");
        public static Image SessionAzureStorageLarge => GetLargeImage("SessionAzureStorage");
        public static Image SessionAzureStorageSmall => GetSmallImage("SessionAzureStorage");
        public static Image SessionEdgeLarge => GetLargeImage("SessionEdge");
        public static Image SessionEdgeSmall => GetSmallImage("SessionEdge");
        public static Image SessionExplorerLarge => GetLargeImage("SessionExplorer");
        public static Image SessionExplorerSmall => GetSmallImage("SessionExplorer");
        public static Image SessionFirefoxLarge => GetLargeImage("SessionFirefox");
        public static Image SessionFirefoxSmall => GetSmallImage("SessionFirefox");
        public static Image SessionGoogleChromeLarge => GetLargeImage("SessionGoogleChrome");
        public static Image SessionGoogleChromeSmall => GetSmallImage("SessionGoogleChrome");
        public static Image SessionIELarge => GetLargeImage("SessionIE");
        public static Image SessionIESmall => GetSmallImage("SessionIE");
        public static Image SessionOperaLarge => GetLargeImage("SessionOpera");
        public static Image SessionOperaSmall => GetSmallImage("SessionOpera");
        public static Image SessionPowerShellLarge => GetLargeImage("SessionPowerShell");
        public static Image SessionRDPSmall => GetSmallImage("SessionRDP");
        public static Image SessionSafariLarge => GetLargeImage("SessionSafari");
        public static Image SessionSafariSmall => GetSmallImage("SessionSafari");
        public static Image SessionSshShellSmall => GetSmallImage("SessionSshShell");
        public static Image SessionVMWareConsoleLarge => GetLargeImage("SessionVMWareConsole");
        public static Image SessionVMWareInfraLarge => GetLargeImage("SessionVMWareInfra");
        public static Image SessionVMWareInfraSmall => GetSmallImage("SessionVMWareInfra");
        public static Image SessionVMWareLarge => GetLargeImage("SessionVMWare");
        public static Image SessionVMWareSmall => GetSmallImage("SessionVMWare");
        public static Image SessionVMWareWorkstationLarge => GetLargeImage("SessionVMWareWorkstation");
        public static Image SessionVMWareWorkstationSmall => GetSmallImage("SessionVMWareWorkstation");
        public static Image SessionVMwareVmrcConsoleLarge => GetLargeImage("SessionVMwareVmrcConsole");
        public static Image SessionVMwareVmrcConsoleSmall => GetSmallImage("SessionVMwareVmrcConsole");
        public static Image SessionVNCSmall => GetSmallImage("SessionVNC");
        public static Image SessionWaykSmall => GetSmallImage("SessionWayk");
        public static Image SessionWebBrowserLarge => GetLargeImage("SessionWebBrowser");
        public static Image SessionWebBrowserSmall => GetSmallImage("SessionWebBrowser");
        public static Image StatusAddOnMissingLarge => GetLargeImage("StatusAddOnMissing");
        public static Image StatusConnectedLarge => GetLargeImage("StatusConnected");
        public static Image StatusConnectedSmall => GetSmallImage("StatusConnected");
        public static Image StatusDisabledLarge => GetLargeImage("StatusDisabled");
        public static Image StatusDisabledSmall => GetSmallImage("StatusDisabled");
        public static Image StatusEmbeddedSmall => GetSmallImage("StatusEmbedded");
        public static Image StatusExpiredLarge => GetLargeImage("StatusExpired");
        public static Image StatusExpiredSmall => GetSmallImage("StatusExpired");
        public static Image StatusFailSmall => GetSmallImage("StatusFail");
        public static Image StatusLockedLarge => GetLargeImage("StatusLocked");
        public static Image StatusLockedSmall => GetSmallImage("StatusLocked");
        public static Image StatusSuccessSmall => GetSmallImage("StatusSuccess");
        public static Image StatusWarningLarge => GetLargeImage("StatusWarning");
        public static Image StatusWarningSmall => GetSmallImage("StatusWarning");
        public static Image StatusWaykDenMachineSmall => GetSmallImage("StatusWaykDenMachine");
        public static Image VPNCustomLarge => GetLargeImage("VPNCustom");
        public static Image VPNCustomSmall => GetSmallImage("VPNCustom");
        public static Image VPNTheGreenBowVPNLarge => GetLargeImage("VPNTheGreenBowVPN");
        public static Image VPNTheGreenBowVPNSmall => GetSmallImage("VPNTheGreenBowVPN");
        public static Image WarningLarge => GetLargeImage("Warning");

        /// <summary>
        /// The placeholder ignores the palette: all images are blank.
        /// </summary>
        public static Image GetSmallImage(string name, string palette = null)
        {
            return GetImage(name, SmallSize);
        }

        public static Image GetMediumImage(string name)
        {
            return GetImage(name, MediumSize);
        }

        public static Image GetLargeImage(string name, string palette = null)
        {
            return GetImage(name, LargeSize);
        }

        public static Image GetSectionImage(string svgName)
        {
            return GetSvgImage(svgName, null, LargeSize);
        }

        public static Image GetSvgSmallImage(string svgName, ImagePaletteType palette = ImagePaletteType.Default)
        {
            return GetSvgImage(svgName, null, SmallSize);
        }

        public static Image GetSvgLargeImage(string svgName, ImagePaletteType palette = ImagePaletteType.Default)
        {
            return GetSvgImage(svgName, null, LargeSize);
        }

        /// <summary>
        /// Converts the blank svg through SvgConverterService when one is set, else gives the
        /// blank image of that size.
        /// </summary>
        public static Image GetSvgImage(string svgName, string color, int size)
        {
            if (SvgConverterService != null)
            {
                return SvgConverterService.Convert(GetSvgRaw(svgName, color), string.Format("{0}{1}x{2}", svgName, size, size), size);
            }

            return GetImage("Svg" + svgName, size);
        }

        public static string GetSvgRaw(string svgName, ImagePaletteType palette)
        {
            return BlankSvg(SmallSize);
        }

        public static string GetSvgRaw(string svgName, string color)
        {
            return BlankSvg(SmallSize);
        }

        public static string GetSvgRaw(string svgName, Color color)
        {
            return BlankSvg(SmallSize);
        }

        public static string GetCustomSvgRaw(string svgName, ImagePaletteType palette)
        {
            return BlankSvg(SmallSize);
        }

        public static string GetCustomSvgRaw(string svgName, string color)
        {
            return BlankSvg(SmallSize);
        }

        private static string BlankSvg(int size)
        {
            return string.Format("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{0}\" height=\"{0}\" viewBox=\"0 0 {0} {0}\"></svg>", size);
        }

        private static Image GetImage(string name, int size)
        {
            string key = name + size;
            lock (images)
            {
                Image image;
                if (!images.TryGetValue(key, out image))
                {
                    Gdk.Pixbuf pixbuf = themeIcons.TryGetValue(name, out var icon) && Gtk.IconTheme.Default.HasIcon(icon) ? Gtk.IconTheme.Default.LoadIcon(icon, size, Gtk.IconLookupFlags.ForceSize) : null;
                    if (pixbuf == null)
                    {
                        pixbuf = new Gdk.Pixbuf(Gdk.Colorspace.Rgb, true, 8, size, size);
                        pixbuf.Fill(0);
                    }

                    image = (Image)pixbuf;
                    images[key] = image;
                }

                return image;
            }
        }
    }
}
