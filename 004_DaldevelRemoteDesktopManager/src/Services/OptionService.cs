/*
 * Exposes application settings as a service by forwarding each property and method to the static
 * OptionManager. Most properties read one field of OptionManager.Options.
 * HttpBrowserLinkerApplicationKey, SelectHostByOption and OptionExtension use
 * OptionManager.OptionExtension instead. No property keeps a value of its own, so every read goes
 * back to OptionManager and sees whatever it holds at that moment. Setters only assign on the
 * shared object and nothing in this class saves after a set; loading, resetting to defaults,
 * backing up and saving are separate methods that the caller invokes.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Holds no fields: every member is a pass-through, so any number of instances all read and
    /// write the same OptionManager state.
    /// </summary>
    public class OptionService : IOptionService
    {
        /// <summary>
        /// Getter-only, like most properties here. Only the members with a set accessor let a
        /// caller change a setting through this service.
        /// </summary>
        public bool AllowTabArrangement
        {
            get
            {
                return OptionManager.Options.AllowTabArrangement;
            }
        }

        public bool AllowTabUndocking
        {
            get
            {
                return OptionManager.Options.AllowTabUndocking;
            }
        }
        public bool CheckForUpdateIncludeBeta
        {
            get
            {
                return OptionManager.Options.CheckForUpdateIncludeBeta;
            }
        }

        public AutoUpdateType CheckForUpdateType
        {
            get
            {
                return OptionManager.Options.CheckForUpdateType;
            }
        }


        public int CommandLineCodePage
        {
            get
            {
                return OptionManager.Options.CommandLineCodePage;
            }
        }

        /// <summary>
        /// Read/write. The setter assigns on the object that OptionManager.Options returns and does
        /// not save it. A caller that wants the change kept must also call SaveOptions.
        /// </summary>
        public string[] ConnectionStatusReportSelectedStatusIDs
        {
            get
            {
                return OptionManager.Options.ConnectionStatusReportSelectedStatusIDs;
            }
            set
            {
                OptionManager.Options.ConnectionStatusReportSelectedStatusIDs = value;
            }
        }

        /// <summary>
        /// This property and CopyOptionResolveVariables below are a writable pair on the same
        /// options object. Both keep their values only as long as the options object does, unless
        /// SaveOptions is called.
        /// </summary>
        public ConnectionCopyParameters CopyOptionParameters
        {
            get
            {
                return OptionManager.Options.CopyOptionParameters;
            }
            set
            {
                OptionManager.Options.CopyOptionParameters = value;
            }
        }

        public bool CopyOptionResolveVariables
        {
            get
            {
                return OptionManager.Options.CopyOptionResolveVariables;
            }
            set
            {
                OptionManager.Options.CopyOptionResolveVariables = value;
            }
        }



        public FtpApplication DefaultFtpApplication
        {
            get
            {
                return OptionManager.Options.DefaultFtpApplication;
            }
        }

        public WebBrowserApplication DefaultLogMeInApplication
        {
            get
            {
                return OptionManager.Options.DefaultLogMeInApplication;
            }
        }


        public bool DefaultOpenEmbedded
        {
            get
            {
                return OptionManager.Options.DefaultOpenEmbedded;
            }
        }

        public VNCType DefaultVNCApplication
        {
            get
            {
                return OptionManager.Options.DefaultVNCApplication;
            }
        }

        public VNCSelectDisplayMode DefaultVNCSelectDisplayMode
        {
            get
            {
                return OptionManager.Options.DefaultVNCSelectDisplayMode;
            }
        }

        public WebBrowserApplication DefaultWebBrowserApplication
        {
            get
            {
                return OptionManager.Options.DefaultWebBrowserApplication;
            }
        }

        public bool DisableAppleScript
        {
            get
            {
                return OptionManager.Options.DisableAppleScript;
            }
        }
        public bool DisableExecuteTypingMacroBalloon
        {
            get
            {
                return OptionManager.Options.DisableExecuteTypingMacroBalloon;
            }
        }

        public bool DisableFooterMac
        {
            get
            {
                return OptionManager.Options.DisableFooterMac;
            }
        }
        /// <summary>
        /// Writable at run time. Like the other setters here, it changes the in-memory option only.
        /// </summary>
        public bool DisableMultiThreadLoading
        {
            get
            {
                return OptionManager.Options.DisableMultiThreadLoading;
            }
            set
            {
                OptionManager.Options.DisableMultiThreadLoading = value;
            }
        }

        public bool DisableRibbonMac
        {
            get
            {
                return OptionManager.Options.DisableRibbonMac;
            }
        }
        public FreeRDPCodecLevel FreeRDPCodecLevel
        {
            get
            {
                return OptionManager.Options.FreeRDPCodecLevel;
            }
        }

        public FreeRDPGatewayTransport FreeRDPGatewayTransport
        {
            get
            {
                return OptionManager.Options.FreeRDPGatewayTransport;
            }
        }

        public string GoogleAuthenticatorAccountNameOverride
        {
            get
            {
                return OptionManager.Options.GoogleAuthenticatorAccountNameOverride;
            }
        }

        /// <summary>
        /// Read from OptionManager.OptionExtension rather than Options. It therefore belongs with
        /// the settings that SaveOptionExtension writes, not the main option set.
        /// </summary>
        public string HttpBrowserLinkerApplicationKey
        {
            get
            {
                return OptionManager.OptionExtension.HttpBrowserLinkerApplicationKey;
            }
        }

        public int KeePassDelay
        {
            get
            {
                return OptionManager.Options.KeePassDelay;
            }
        }

        public TriStateBoolean KeePassFileChecking
        {
            get
            {
                return OptionManager.Options.KeePassFileChecking;
            }
        }

        public KeePassListPromptBehavior KeePassListPromptBehavior
        {
            get
            {
                return OptionManager.Options.KeePassListPromptBehavior;
            }
        }

        public KeePassNameFilteringMode KeePassNameFilteringMode
        {
            get
            {
                return OptionManager.Options.KeePassNameFilteringMode;
            }
        }

        public DefaultBoolean KeePassNameFilteringCaseSensitive
        {
            get
            {
                return OptionManager.Options.KeePassNameFilteringCaseSensitive;
            }
        }

        public bool KeePassUseCustomCredentials
        {
            get
            {
                return OptionManager.Options.KeePassUseCustomCredentials;
            }
        }


        public int LogMeInProcessTime
        {
            get
            {
                return OptionManager.Options.LogMeInProcessTime;
            }
        }

        public int MRUPasswordPatternMaxItem
        {
            get
            {
                return OptionManager.Options.MRUPasswordPatternMaxItem;
            }
        }


        /// <summary>
        /// Read-only. The two properties after it, the passport and software renewal day counts,
        /// are writable, while the warranty count further down is read-only again.
        /// </summary>
        public int NotificationExpiringDays
        {
            get
            {
                return OptionManager.Options.NotificationExpiringDays;
            }
        }

        public int NotificationExpiringPassportDays
        {
            get
            {
                return OptionManager.Options.NotificationExpiringPassportDays;
            }
            set
            {
                OptionManager.Options.NotificationExpiringPassportDays = value;
            }
        }

        public int NotificationExpiringSoftwareRenewalDays
        {
            get
            {
                return OptionManager.Options.NotificationExpiringSoftwareRenewalDays;
            }
            set
            {
                OptionManager.Options.NotificationExpiringSoftwareRenewalDays = value;
            }
        }

        public int NotificationExpiringWarrantyDays
        {
            get
            {
                return OptionManager.Options.NotificationExpiringWarrantyDays;
            }
        }

        public OfflineSecurity OfflineSecurity
        {
            get
            {
                return OptionManager.Options.OfflineSecurity;
            }
        }

        /// <summary>
        /// Hands out the whole extension object. Callers needing an extension setting that has no
        /// dedicated property here read it through this.
        /// </summary>
        public OptionExtension OptionExtension
        {
            get
            {
                return OptionManager.OptionExtension;
            }
        }

        /// <summary>
        /// Returns the complete IOption object behind every Options-based property in this class.
        /// This is the route for settings not wrapped individually.
        /// </summary>
        public IOption Options
        {
            get
            {
                return OptionManager.Options;
            }
        }

        /// <summary>
        /// A flag held by OptionManager, not by the options object. Both get and set go straight to
        /// OptionManager.OptionsLoaded, so every instance of this service shares it.
        /// </summary>
        public bool OptionsLoaded
        {
            get
            {
                return OptionManager.OptionsLoaded;
            }
            set
            {
                OptionManager.OptionsLoaded = value;
            }
        }

        /// <summary>
        /// Writable together with PingTimeout below. Both assign directly on the shared options
        /// object without saving.
        /// </summary>
        public PingConnectionMethod PingConnectionMethod
        {
            get
            {
                return OptionManager.Options.PingConnectionMethod;
            }
            set
            {
                OptionManager.Options.PingConnectionMethod = value;
            }
        }


        public int PingTimeout
        {
            get
            {
                return OptionManager.Options.PingTimeout;
            }
            set
            {
                OptionManager.Options.PingTimeout = value;
            }
        }

        public string RDPApplicationPathOverride
        {
            get
            {
                return OptionManager.Options.RDPApplicationPathOverride;
            }
        }
        public ScreenConnectVersion ScreenConnectVersion
        {
            get
            {
                return OptionManager.Options.ScreenConnectVersion;
            }
        }

        /// <summary>
        /// The public name drops the Mac suffix, but it reads and writes
        /// OptionExtension.SelectHostByOptionMac. A value set here is stored with the extension
        /// settings, which this class saves through SaveOptionExtension.
        /// </summary>
        public HostValue SelectHostByOption
        {
            get
            {
                return OptionManager.OptionExtension.SelectHostByOptionMac;
            }
            set
            {
                OptionManager.OptionExtension.SelectHostByOptionMac = value;
            }
        }

        public int ServicesSearchTimeout
        {
            get
            {
                return OptionManager.Options.ServicesSearchTimeout;
            }
        }

        public bool ShowTabsOnUndockedWindows
        {
            get
            {
                return OptionManager.Options.ShowTabsOnUndockedWindows;
            }
        }
        /// <summary>
        /// A fixed identifying string that does not depend on any option state.
        /// </summary>
        public string ServiceName
        {
            get
            {
                return "OptionService";
            }
        }

        public void AddBeforeSaveAllOptionExtension(EventHandler beforeSaveAllOptionExtension)
        {
        }

        public void BackupCurrentOptionFileName()
        {
            OptionManager.BackupCurrentOptionFileName();
        }

        /// <summary>
        /// Asks the options object itself rather than OptionManager. The answer follows whatever
        /// debug setting the current Options instance carries.
        /// </summary>
        public bool IsDebugLevel(DebugLevel level)
        {
            return OptionManager.Options.IsDebugLevel(level);
        }

        /// <summary>
        /// Forwards to OptionManager.LoadDefaultOption. Because every property reads OptionManager
        /// live, values read afterwards come from whatever options the manager then holds.
        /// </summary>
        public void LoadDefaultOption()
        {
            OptionManager.LoadDefaultOption();
        }

        public void LoadOptions()
        {
            OptionManager.LoadOptions();
        }

        /// <summary>
        /// forceSave defaults to false and is passed on unchanged, so callers that omit it get the
        /// manager's non-forced save.
        /// </summary>
        public void SaveOptions(bool forceSave = false)
        {
            OptionManager.SaveOptions(forceSave);
        }

        /// <summary>
        /// Saves only through OptionManager.SaveOptionExtension. Use it after changing
        /// SelectHostByOption or other OptionExtension values.
        /// </summary>
        public void SaveOptionExtension()
        {
            OptionManager.SaveOptionExtension();
        }
    }
}
