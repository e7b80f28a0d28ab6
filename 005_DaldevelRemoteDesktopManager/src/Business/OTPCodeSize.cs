namespace Daldevel.RemoteDesktopManager.Business
{
    public enum OTPCodeSize
    {
        Six_digit,
        Eight_digit
    }
}
