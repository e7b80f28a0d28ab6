using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The two-factor authentication of a data source or user: its kind, the account it is bound
    /// to and the shared key.
    /// </summary>
    [Serializable]
    public class TwoFactorInfo
    {
        public string AccountName { get; set; }

        public TwoFactorAuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// True when a kind of two-factor authentication is chosen.
        /// </summary>
        public DuoCapability DuoSelectedCapability { get; set; }

        public string DuoSelectedDeviceID { get; set; }

        public bool IsAvailable => AuthenticationType != TwoFactorAuthenticationType.None;

        public bool IsConfigured { get; set; }

        public bool IsPreConfigured { get; set; }

        public bool IsTwilio { get; set; }

        public string Key { get; set; }

        public string ValidationCode { get; set; }

        public TwoFactorInfo Clone()
        {
            return (TwoFactorInfo)MemberwiseClone();
        }

        /// <summary>
        /// Back to no two-factor authentication, with nothing configured.
        /// </summary>
        public void Reset()
        {
            AccountName = null;
            AuthenticationType = TwoFactorAuthenticationType.None;
            IsConfigured = false;
            IsPreConfigured = false;
            Key = null;
            ValidationCode = null;
        }
    }
}
