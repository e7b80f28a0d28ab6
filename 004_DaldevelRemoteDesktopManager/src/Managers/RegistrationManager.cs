using System;
using System.Globalization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The registration of the application. No serial is accepted (License holds no validator),
    /// so the application runs as the free edition: the enterprise, trial and site checks refuse,
    /// and the free registration is asked for at once.
    /// </summary>
    public static class RegistrationManager
    {
        public static string CurrentEditionLabel => IsEnterpriseEdition ? EnterpriseLabel : UIResources.gbFreeEdition;

        public static string EnterpriseLabel => BusinessResources.ApplicationEdition_Enterprise;

        /// <summary>
        /// Days left to register the free edition: none, as no grace period is granted.
        /// </summary>
        public static int FreeRegistrationDaysLeft => 0;

        public static bool IsBeta => false;

        public static bool IsEnterpriseEdition => !IsFreeEdition && IsValidLicense(Serial);

        public static bool IsFreeEdition { get; set; } = true;

        public static bool IsLimitedMode => SubscriptionExpired;

        public static bool IsReady => true;

        public static bool IsRegisteredEnterprise => IsEnterpriseEdition;

        public static bool IsRegisteredFree => IsValidLicense(Serial);

        public static bool IsRegisteredJump => IsValidLicense(Serial);

        public static bool IsTrial => false;

        public static bool IsTrialExpired => false;

        /// <summary>
        /// The data source the licence was taken from (Guid.Empty when none).
        /// </summary>
        public static Guid LicenseDatasourceID { get; set; }

        public static string Serial { get; set; } = string.Empty;

        public static bool SubscriptionExpired => false;

        public static int TrialRemainingDays => 0;

        public static DateTime? UpgradeExpiration => GetExpirationDateFromSerial(Serial);

        public static void Buy()
        {
            WebBrowserManager.OpenBrowser(UrlConsts.RDM_BUY);
        }

        public static bool CanShowLicenses()
        {
            return LicenseDatasourceID != Guid.Empty;
        }

        /// <summary>
        /// Updates are open unless a licence's upgrade period has ended.
        /// </summary>
        public static bool CanUpdate()
        {
            return UpgradeExpiration == null || UpgradeExpiration.Value >= DateTime.Today;
        }

        /// <summary>
        /// Whether the free upgrade period of a licence ended before today.
        /// </summary>
        public static bool CheckFreeUpgradePeriodOver(DateTime endDate)
        {
            return endDate.Date < DateTime.Today;
        }

        public static RegistrationError CheckRegistration(bool ignoreExpiration)
        {
            return SetSerial(Serial, ignoreExpiration);
        }

        public static string GetEditionLabel(ApplicationEdition edition)
        {
            return edition == ApplicationEdition.Enterprise ? EnterpriseLabel : UIResources.gbFreeEdition;
        }

        /// <summary>
        /// The expiration a serial carries; null as no serial can be read.
        /// </summary>
        public static DateTime? GetExpirationDateFromSerial(string serial, bool ignoreError = true)
        {
            return null;
        }

        public static string GetExpirationLabel()
        {
            return GetExpirationLabel(UpgradeExpiration, false);
        }

        public static string GetExpirationLabel(DateTime? date, bool isSubscription)
        {
            if (date == null)
            {
                return string.Empty;
            }

            if (date.Value.Date < DateTime.Today)
            {
                return isSubscription ? MsgResources.TheCurrentSubscriptionIsExpired : MsgResources.LicenseIsExpired;
            }

            return date.Value.ToShortDateString();
        }

        public static string GetLicenseWarningMessage(LicenseWarningType warning)
        {
            switch (warning)
            {
                case LicenseWarningType.Expired:
                case LicenseWarningType.DaldevelLicenseExpired:
                    return MsgResources.LicenseIsExpired;
                default:
                    return string.Format(MsgResources.YourLicenseWillExpireInDays, TrialRemainingDays);
            }
        }

        /// <summary>
        /// What a serial is a key for; null as no serial can be read.
        /// </summary>
        public static ProductLicense GetProductLicense(string serial)
        {
            return null;
        }

        public static string GetTrialRemainingDaysLabel()
        {
            return IsTrialExpired ? MsgResources.TrialIsExpired : string.Empty;
        }

        public static bool IsExpired(string serial)
        {
            return !IsValidLicense(serial);
        }

        public static bool IsSiteOrBetter(string serial)
        {
            return IsValidLicense(serial);
        }

        public static bool IsTrialLicense(string serial)
        {
            return License.IsTrial(serial, ApplicationManager.Descriptor.LicenseProductName, ApplicationManager.Descriptor.LicenseProductVersion);
        }

        public static bool IsValidLicense(string serial)
        {
            return !string.IsNullOrEmpty(serial) && !License.IsInvalid(serial);
        }

        /// <summary>
        /// Trials are given by the licence server, which this program cannot reach.
        /// </summary>
        public static void RequestTrial()
        {
            Kernel.Kernel.UIService.ShowFeatureNotSupported();
        }

        /// <summary>
        /// Takes a serial only when it is a valid licence; the serial in force stays otherwise.
        /// </summary>
        public static RegistrationError SetSerial(string serial, bool ignoreExpiration = false)
        {
            if (!IsValidLicense(serial))
            {
                return RegistrationError.UnableToReadSerial;
            }

            Serial = serial;
            IsFreeEdition = false;
            return RegistrationError.None;
        }

        public static bool ShowFeatureNotSupported(string message)
        {
            return Kernel.Kernel.UIService.ShowFeatureNotSupported(message);
        }

        public static void ShowFreeUpgradePeriodOver()
        {
            Kernel.Kernel.UIService.ShowFreeUpgradePeriodOver();
        }

        public static bool ShowRegisterEnterprise(bool closeOnCancel)
        {
            Kernel.Kernel.UIService.ShowRegistrationOption(out _);
            return IsEnterpriseEdition;
        }

        public static bool ShowRegisterFree()
        {
            Kernel.Kernel.UIService.ShowRegistrationOption(out _);
            return IsRegisteredFree;
        }

        /// <summary>
        /// Takes the licence of the data source's user, if valid.
        /// </summary>
        public static bool TrySetSerialFromUser(ConnectionEngine engine)
        {
            string serial = engine?.DataSourceSettings?.Serial;
            return IsValidLicense(serial) && SetSerial(serial) != RegistrationError.UnableToReadSerial;
        }

        /// <summary>
        /// Enterprise features ask for the enterprise edition; otherwise the user is told so.
        /// </summary>
        public static bool ValidateEnterprise()
        {
            if (IsEnterpriseEdition)
            {
                return true;
            }

            Kernel.Kernel.UIService.ShowFeatureNotSupported();
            return false;
        }
    }
}
