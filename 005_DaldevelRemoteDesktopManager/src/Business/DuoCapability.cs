namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How a Duo device confirms a sign-in: as Duo chooses, a push, a call, a text, or a code shown
    /// by its application.
    /// </summary>
    public enum DuoCapability
    {
        Auto,
        Push,
        Phone,
        Sms,
        MobileOtp
    }
}
