namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The settings of the earlier shared passphrase provider: a stamp of the prepared passphrase.
    /// </summary>
    public class SharedPasswordSecurityProviderConfigurationLegacy
    {
        public string PassphraseStamp { get; set; }
    }
}
