namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How a data source rates password strength. Daldevel is the name some views give to Default.
    /// </summary>
    public enum PasswordStrengthCalculator
    {
        Default,
        Google,
        Zxcvbn,

        Daldevel = Default
    }
}
