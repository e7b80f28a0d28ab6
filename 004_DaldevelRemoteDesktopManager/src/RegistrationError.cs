namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Why a registration failed.
    /// </summary>
    public enum RegistrationError
    {
        Expired,
        UnableToReadSerial
    }
}
