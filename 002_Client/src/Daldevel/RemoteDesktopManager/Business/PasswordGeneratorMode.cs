namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PasswordGeneratorMode
    {
        Default,
        Pattern,
        PasswordGenerator,
        Pronounceable,
        Readable,
        ServerPasswordChange,
        Advanced,
        Custom
    }
}
