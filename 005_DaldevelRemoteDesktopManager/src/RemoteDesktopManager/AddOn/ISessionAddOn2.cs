namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// Second version of the session add-on contract: pre-connection and the category of entry.
    /// </summary>
    public interface ISessionAddOn2 : ISessionAddOn
    {
        SessionAddOnConnectionCategory ConnectionCategory { get; }

        bool SupportPreConnect { get; }

        /// <summary>
        /// Called once a session of this add-on has been closed, with the add-on settings
        /// (serialised properties) of the closed entry.
        /// </summary>
        void AfterClose(string properties);
    }
}
