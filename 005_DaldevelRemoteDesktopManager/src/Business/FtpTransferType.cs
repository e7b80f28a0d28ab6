namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How FTP transfers files: as bytes, or as text with line ends converted.
    /// </summary>
    public enum FtpTransferType
    {
        Binary,
        Ascii
    }
}
