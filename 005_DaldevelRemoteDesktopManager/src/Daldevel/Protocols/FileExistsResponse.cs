namespace Daldevel.Protocols
{
    /// <summary>
    /// The answer to a transfer whose target file already exists.
    /// </summary>
    public enum FileExistsResponse
    {
        Cancel,
        Overwrite,
        Resume,
        Skip
    }
}
