namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PasswordComplexityValidation
    {
        Incomplete,
        Warning,
        Force
    }
}
