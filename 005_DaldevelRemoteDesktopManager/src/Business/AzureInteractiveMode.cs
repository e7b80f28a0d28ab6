namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The azure interactive mode values: AvailableOnServer, Default, NotAvailableOnServer, Persist, ....
    /// </summary>
    public enum AzureInteractiveMode
    {
        AvailableOnServer,
        Default,
        NotAvailableOnServer,
        Persist,
        Auto,
        Browser
    }
}
