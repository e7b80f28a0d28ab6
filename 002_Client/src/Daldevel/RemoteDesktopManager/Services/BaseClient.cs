namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// A client of the application: what the business layer asks of the program that hosts it.
    /// </summary>
    public abstract class BaseClient
    {
        public abstract string ClientID { get; }

        public abstract ApplicationDescriptor ApplicationDescriptor { get; }
    }
}
