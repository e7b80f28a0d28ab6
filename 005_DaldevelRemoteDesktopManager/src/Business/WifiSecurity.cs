namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The security of a wireless network kept in a Wi-Fi data entry.
    /// </summary>
    public enum WifiSecurity
    {
        None,
        WEP,
        WPA,
        WPA2,
        WPA3
    }
}
