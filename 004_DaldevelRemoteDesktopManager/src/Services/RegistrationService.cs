/*
 * Exposes licensing state and registration actions by forwarding to the static
 * RegistrationManager. Edition and trial flags, day counts, expiry and labels are read from the
 * manager on each access, and Serial and IsFreeEdition can be written back. The methods pass
 * through checks, label formatting, dialogs, and purchase or trial requests. Two of them fix an
 * argument to true that the manager's signature would otherwise let a caller choose. The class has
 * no access modifier, so it is internal, and only code in its own assembly can name it directly.
 */
using Daldevel.RemoteDesktopManager.Managers;
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    class RegistrationService : IRegistrationService
    {
        /// <summary>
        /// Like every getter in this class, this reads RegistrationManager live and caches nothing.
        /// </summary>
        public string CurrentEditionLabel
        {
            get
            {
                return RegistrationManager.CurrentEditionLabel;
            }
        }

        public string EnterpriseLabel
        {
            get
            {
                return RegistrationManager.EnterpriseLabel;
            }
        }

        /// <summary>
        /// An int read from the manager each time. TrialRemainingDays further down works the same
        /// way.
        /// </summary>
        public int FreeRegistrationDaysLeft
        {
            get
            {
                return RegistrationManager.FreeRegistrationDaysLeft;
            }
        }

        public bool IsBeta
        {
            get
            {
                return RegistrationManager.IsBeta;
            }
        }

        public bool IsEnterpriseEdition
        {
            get
            {
                return RegistrationManager.IsEnterpriseEdition;
            }
        }

        /// <summary>
        /// Writable: the setter assigns RegistrationManager.IsFreeEdition, which is shared by every
        /// instance of this service.
        /// </summary>
        public bool IsFreeEdition
        {
            get
            {
                return RegistrationManager.IsFreeEdition;
            }
            set
            {
                RegistrationManager.IsFreeEdition = value;
            }
        }

        public bool IsLimitedMode
        {
            get
            {
                return RegistrationManager.IsLimitedMode;
            }
        }

        public bool IsReady
        {
            get
            {
                return RegistrationManager.IsReady;
            }
        }

        public bool IsRegisteredFree
        {
            get
            {
                return RegistrationManager.IsRegisteredFree;
            }
        }

        public bool IsRegisteredJump
        {
            get
            {
                return RegistrationManager.IsRegisteredJump;
            }
        }

        public bool IsTrial
        {
            get
            {
                return RegistrationManager.IsTrial;
            }
        }

        public bool IsTrialExpired
        {
            get
            {
                return RegistrationManager.IsTrialExpired;
            }
        }

        /// <summary>
        /// The setter hands the new serial straight to RegistrationManager. IsValidLicense and
        /// IsSiteOrBetter take a serial as an argument instead, so a candidate serial can be
        /// checked there before it is assigned here.
        /// </summary>
        public string Serial
        {
            get
            {
                return RegistrationManager.Serial;
            }
            set
            {
                RegistrationManager.Serial = value;
            }
        }

        public string ServiceName
        {
            get
            {
                return "RegistrationService";
            }
        }

        public bool SubscriptionExpired
        {
            get
            {
                return RegistrationManager.SubscriptionExpired;
            }
        }

        public int TrialRemainingDays
        {
            get
            {
                return RegistrationManager.TrialRemainingDays;
            }
        }

        /// <summary>
        /// Nullable; a null from the manager is returned as null.
        /// </summary>
        public DateTime? UpgradeExpiration
        {
            get
            {
                return RegistrationManager.UpgradeExpiration;
            }
        }

        public void Buy()
        {
            RegistrationManager.Buy();
        }

        public bool CanUpdate()
        {
            return RegistrationManager.CanUpdate();
        }

        /// <summary>
        /// Always passes true as the second argument to RegistrationManager.CheckRegistration.
        /// Callers of this service cannot supply another value.
        /// </summary>
        public RegistrationError CheckRegistration()
        {
            return RegistrationManager.CheckRegistration(true);
        }

        public string GetEditionLabel(ApplicationEdition edition)
        {
            return RegistrationManager.GetEditionLabel(edition);
        }

        /// <summary>
        /// Also fixes the second argument to true when asking the manager for the expiry date of
        /// the given serial.
        /// </summary>
        public DateTime? GetExpirationDateFromSerial(string registrationSerial)
        {
            return RegistrationManager.GetExpirationDateFromSerial(registrationSerial, true);
        }

        /// <summary>
        /// The parameterless overload calls the manager's parameterless GetExpirationLabel. The
        /// next overload forwards an explicit date and the isSubscription flag.
        /// </summary>
        public string GetExpirationLabel()
        {
            return RegistrationManager.GetExpirationLabel();
        }

        public string GetExpirationLabel(DateTime? date, bool isSubscription)
        {
            return RegistrationManager.GetExpirationLabel(date, isSubscription);
        }

        public string GetTrialRemainingDaysLabel()
        {
            return RegistrationManager.GetTrialRemainingDaysLabel();
        }

        public bool IsSiteOrBetter(string serial)
        {
            return RegistrationManager.IsSiteOrBetter(serial);
        }

        public bool IsValidLicense(string serial)
        {
            return RegistrationManager.IsValidLicense(serial);
        }

        public void RequestTrial()
        {
            RegistrationManager.RequestTrial();
        }

        public void ShowFreeUpgradePeriodOver()
        {
            RegistrationManager.ShowFreeUpgradePeriodOver();
        }

        public bool ShowRegisterEnterprise(bool closeOnCancel, bool focusJump = false)
        {
            return RegistrationManager.ShowRegisterEnterprise(closeOnCancel);
        }

        public bool ShowRegisterFree()
        {
            return RegistrationManager.ShowRegisterFree();
        }

        public bool ValidateEnterprise()
        {
            return RegistrationManager.ValidateEnterprise();
        }
    }
}
