/*
 * Service contract for licensing: edition labels and flags, trial and free days left, a serial,
 * expiry dates and labels, license checks on serial strings, and calls to buy, request a trial,
 * register and validate an enterprise license.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using System;
    using Daldevel.RemoteDesktopManager;

    public interface IRegistrationService : IService
    {
        string CurrentEditionLabel { get; }

        string EnterpriseLabel { get; }

        int FreeRegistrationDaysLeft { get; }

        bool IsBeta { get; }

        bool IsEnterpriseEdition { get; }

        /// <summary>
        /// IsFreeEdition and Serial are the only settable members of this contract.
        /// </summary>
        bool IsFreeEdition { get; set; }

        bool IsReady { get; }

        bool IsRegisteredFree { get; }

        bool IsRegisteredJump { get; }

        bool IsTrial { get; }

        string Serial { get; set; }

        int TrialRemainingDays { get; }

        /// <summary>
        /// A nullable DateTime, as is the result of GetExpirationDateFromSerial, so callers must
        /// handle null.
        /// </summary>
        DateTime? UpgradeExpiration { get; }

        void Buy();

        bool CanUpdate();

        RegistrationError CheckRegistration();

        string GetEditionLabel(ApplicationEdition edition);

        DateTime? GetExpirationDateFromSerial(string registrationSerial);

        string GetExpirationLabel();

        /// <summary>
        /// The overload with no arguments takes no date, while this one takes a nullable date and a
        /// subscription flag.
        /// </summary>
        string GetExpirationLabel(DateTime? date, bool isSubscription);

        bool IsSiteOrBetter(string serial);

        bool IsValidLicense(string serial);

        void RequestTrial();

        /// <summary>
        /// When omitted, focusJump defaults to false; closeOnCancel is always required.
        /// </summary>
        bool ShowRegisterEnterprise(bool closeOnCancel, bool focusJump = false);

        bool ShowRegisterFree();

        bool ValidateEnterprise();
    }
}
