namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How a Wayk session signs in.
    /// </summary>
    public enum WaykAuthType
    {
        Password,
        UsernameAndPassword,
        Integrated,
        NtlmSspi,
        AuthenticationToken,
        Certificate,
        SmartCard,
        Den,
        WaykDen
    }
}
