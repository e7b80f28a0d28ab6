namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A status an entry can be given (and what it does to the entry, such as locking it).
    /// </summary>
    public class ConnectionStatusDescriptor
    {
        public ConnectionStatusBehavior Behavior { get; set; }

        public string ID { get; set; }
    }
}
