namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An object that the offline engine stores in a form of its own.
    /// </summary>
    public interface ICanSerializeForOffline
    {
        bool SerializeForOffline { get; set; }
    }
}
