namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Why a registration failed (None: it did not).
    /// </summary>
    public enum RegistrationError
    {
        None,
        Expired,
        UnableToReadSerial
    }
}
