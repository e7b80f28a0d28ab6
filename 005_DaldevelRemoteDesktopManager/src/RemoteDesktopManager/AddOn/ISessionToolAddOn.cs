namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// An add-on that provides a session tool.
    /// </summary>
    public interface ISessionToolAddOn : IAddOn
    {
    }
}
