namespace Daldevel.RemoteDesktopManager.Business
{
    public enum UserEntityPasswordFormat
    {
        SHA256,
        Clear,
        PBKDF2,
        Argon2
    }
}
