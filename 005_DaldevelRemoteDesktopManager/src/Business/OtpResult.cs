namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A one-time password computed from a key, with how long it stays valid.
    /// </summary>
    public class OtpResult
    {
        public string Code { get; set; }

        public int RemainingSeconds { get; set; }

        public OTPResultStatus Status { get; set; }
    }
}
