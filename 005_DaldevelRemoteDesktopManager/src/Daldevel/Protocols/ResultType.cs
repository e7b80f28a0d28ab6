namespace Daldevel.Protocols
{
    /// <summary>
    /// The command a file transfer result answers.
    /// </summary>
    public enum ResultType
    {
        List,
        Stat,
        Upload,
        Download,
        Move,
        Rename,
        Delete,
        RemoveDir,
        NewDir
    }
}
