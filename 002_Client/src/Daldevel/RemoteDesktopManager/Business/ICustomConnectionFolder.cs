namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A user folder of a custom tree view (the favorites): a name, which may hold a group path,
    /// and the IDs of the entries placed in it.
    /// </summary>
    public interface ICustomConnectionFolder
    {
        string[] IDs { get; }
        string Name { get; }
        /// <summary>
        /// Rebuilds an entry the folder keeps a copy of but that is not in the loaded list; null
        /// when the folder holds nothing for that ID.
        /// </summary>
        Connection CreateFromPayload(string id);
    }
}
