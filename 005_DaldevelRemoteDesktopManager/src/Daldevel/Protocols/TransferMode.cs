namespace Daldevel.Protocols
{
    /// <summary>
    /// How a file's bytes travel: as they are, or as text with the server's line endings.
    /// </summary>
    public enum TransferMode
    {
        Binary,
        Ascii
    }
}
