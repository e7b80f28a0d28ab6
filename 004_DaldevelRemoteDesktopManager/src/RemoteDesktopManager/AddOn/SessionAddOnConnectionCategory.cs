namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// The category a session add-on is listed under.
    /// </summary>
    public enum SessionAddOnConnectionCategory
    {
        Document,
        Remote,
        Server,
        Utility
    }
}
