namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Answer to a file-already-exists prompt. Members have no explicit values, so their order sets
    /// their numbers; insert new ones at the end.
    /// </summary>
    public enum FileExistsResult
    {
        /// <summary>
        /// will overwrite the current file
        /// </summary>
        Overwrite,
        /// <summary>
        /// will overwrite all file
        /// </summary>
        OverwriteAll,
        /// <summary>
        /// will overwrite all file that are older than the current on
        /// </summary>
        OverwriteAllOlder,
        /// <summary>
        /// will overwrite all file that the size differ
        /// </summary>
        OverwriteIfSizeDiffer,
        /// <summary>
        /// will skip the current file
        /// </summary>
        Skip,
        /// <summary>
        /// will skip all existing file
        /// </summary>
        SkipAll,
        /// <summary>
        /// will rename the file
        /// </summary>
        Rename,
        /// <summary>
        /// will cancel the current operation
        /// </summary>
        Cancel,

        /// <summary>
        /// Retry has no summary; as the last member it takes the value 8.
        /// </summary>
        Retry
    }
}
