namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What an entry loses when it goes through its XML and back (the link to its parent entry):
    /// taken from the original and put back on the copy.
    /// </summary>
    public class ConnectionSubData
    {
        private readonly Connection parent;

        public ConnectionSubData(Connection connection)
        {
            parent = connection.Parent;
        }

        public void Restore(Connection connection)
        {
            connection.Parent = parent;
        }
    }
}
