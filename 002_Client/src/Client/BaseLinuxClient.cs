/*
 * Runs the one-time startup of the Linux client. Initialize sets up the application services and
 * lets subclasses register theirs through OnRegisterServices. It then pushes this client, runs the
 * application with the given arguments, and applies the lock state, the theme stylesheet, the
 * resource cultures and a repeating token refresh. A second call throws InvalidOperationException.
 */
using System;
using GLib;
using Gtk;
using Daldevel.RemoteDesktopManager.Services;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Client
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public abstract class BaseLinuxClient : BaseClient
    {
        /// <summary>
        /// Used as both the first delay and the repeat interval, in ticks, of the token refresh
        /// action registered at the end of Initialize.
        /// </summary>
        private const int AutoRefreshAzureTokenTicks = 300;

        public override string ClientID => "00000000-0000-0000-0000-000000000000";

        private bool initialized;

        public void Initialize(params string[] args)
        {
            if (initialized)
            {
                throw new InvalidOperationException();
            }
            else
            {
                // The flag is set before any other work, so if a later step throws, another call
                // still throws InvalidOperationException instead of running the startup again.
                initialized = true;

                System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;

                Daldevel.RemoteDesktopManager.Services.Application.Initialise();
                ServiceMediator.OnServiceStarted += args =>
                {
                };

                // Runs after Application.Initialise and before PushClient and Run, so services
                // registered by an override exist when the application starts.
                this.OnRegisterServices();

                Daldevel.RemoteDesktopManager.Services.Application.PushClient(this);
                Daldevel.RemoteDesktopManager.Services.Application.Run(args);

                AnalyticsManager.Initialize();

                LockService.EnsureLockedIfNeeded();

                if (UIManager.FrmMain != null)
                {
                    // The main window may have been shown before the lock was known: it shows
                    // the lock screen now.
                    if (LockService.IsLocked)
                        UIService.LockUI();
                    UIManager.FrmMain.ResetFirstLoadedConnections();
                }

                UIManager.AllPhasesInitialized = true;

                // Light and Dark each load their own embedded stylesheet; every other theme value
                // falls back to the system stylesheet.
                var themeCSS = OptionManager.Options.LinuxTheme switch
                {
                    LinuxUITheme.Light => ResourceHelper.GetDataFromResource(ResourceHelper.GetFullResourceNameFromQualifiedName("Styles.LightTheme.css")),
                    LinuxUITheme.Dark => ResourceHelper.GetDataFromResource(ResourceHelper.GetFullResourceNameFromQualifiedName("Styles.DarkTheme.css")),
                    _ => ResourceHelper.GetDataFromResource(ResourceHelper.GetFullResourceNameFromQualifiedName("Styles.SystemTheme.css"))
                };

                // Only themes other than System and Light, such as Dark, reset the remote desktop
                // palette entry to the default color.
                if (OptionManager.Options.LinuxTheme != LinuxUITheme.System &&
                    OptionManager.Options.LinuxTheme != LinuxUITheme.Light)
                {
                    ImagePaletteManager.GetDefinition(ImagePaletteType.Remote_Desktop).Color = ImagePaletteManager.DefaultColor;
                }

                // A missing or empty stylesheet adds no provider; otherwise it is added for the
                // default screen at priority 600, GTK's application priority.
                if (!string.IsNullOrEmpty(themeCSS))
                {
                    var css = new CssProvider();
                    css.LoadFromData(themeCSS);
                    StyleContext.AddProviderForScreen(Gdk.Screen.Default, css, 600);
                }

                // All three resource sets take the UI culture, so later string lookups use the
                // user's language.
                Daldevel.RemoteDesktopManager.Properties.UIResources.Culture = LocalizationManager.UICulture;
                Daldevel.RemoteDesktopManager.Properties.MsgResources.Culture = LocalizationManager.UICulture;
                Daldevel.RemoteDesktopManager.Properties.BusinessResources.Culture = LocalizationManager.UICulture;

                // Registers the repeating Azure token refresh under the IAzureAuthService key,
                // after every other startup step.
                TickManager.AddRepeatTickAction("IAzureAuthService", AutoRefreshAzureTokenTicks, AutoRefreshAzureTokenTicks, ActionService.RefreshAzureToken, true);
            }
        }

        protected virtual void OnRegisterServices()
        {
        }
    }
}
