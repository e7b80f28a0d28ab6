namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The last pass mode type values: PasswordManagerOnline, Web.
    /// </summary>
    public enum LastPassModeType
    {
        PasswordManagerOnline,
        Web
    }
}
