namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Supplies the folders of a tree view shown in custom folder mode.
    /// </summary>
    public abstract class CustomFolderManager
    {
        public abstract ICustomConnectionFolder[] Folders { get; }

        /// <summary>
        /// The folder holding the entry, or null.
        /// </summary>
        public abstract ICustomConnectionFolder Find(Connection connection);
    }
}
