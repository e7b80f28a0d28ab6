namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Addresses of the vendor's web pages that the application links to.
    /// </summary>
    public static class UrlConsts
    {
        public const string RDM_BUY = "https://product.example/Home/Buy";
    }
}
