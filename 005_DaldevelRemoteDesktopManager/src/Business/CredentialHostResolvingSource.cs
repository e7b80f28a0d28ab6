namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The credential host resolving source values: GlobalSettings, MyAccountSettings, RDMSettings.
    /// </summary>
    public enum CredentialHostResolvingSource
    {
        GlobalSettings,
        MyAccountSettings,
        RDMSettings
    }
}
