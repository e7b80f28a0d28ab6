namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What a PuTTY session records to its log.
    /// </summary>
    public enum TelnetRecordingMode
    {
        AsciiOutput,
        BinaryOutput
    }
}
