namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A command run on a remote computer, found by the dispatcher under its name.
    /// </summary>
    public interface IRemoteCommand<TResult, TParameters>
    {
        string Name { get; }

        TResult Execute(ConnectionContext context, TParameters parameters);
    }
}
