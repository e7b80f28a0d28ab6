namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// Gives add-ons the application's services (see IAddOnServices).
    /// </summary>
    public static class AddOnServices
    {
        public static IAddOnServices Services { get; private set; }

        public static void Init(IAddOnServices services)
        {
            Services = services;
        }
    }
}
