namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The choices for remote audio recording; RDPConnection.AudioCaptureRedirectionMode stores
    /// them as a bool (Enabled is true).
    /// </summary>
    public enum RDPAudioCaptureRedirectionMode
    {
        Disabled = 0,
        Enabled = 1
    }
}
