using Daldevel.RemoteDesktopManager;

namespace Daldevel.Protocols
{
    /// <summary>
    /// The answer to a transfer whose target file already exists: the choices of the program's
    /// FileExistsResult that a transfer acts on, with the same values.
    /// </summary>
    public enum FileExistsResponse
    {
        Overwrite = FileExistsResult.Overwrite,
        OverwriteAll = FileExistsResult.OverwriteAll,
        Skip = FileExistsResult.Skip,
        SkipAll = FileExistsResult.SkipAll,
        Cancel = FileExistsResult.Cancel
    }
}
