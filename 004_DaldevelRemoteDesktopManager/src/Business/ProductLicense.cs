namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What a licence key is for: the product and the kind of licence.
    /// </summary>
    public class ProductLicense
    {
        public enum ProductNames
        {
            RDM,
            RemoteDesktopManager,
            RemoteDesktopManagerPlatinum,
            AdminArsenal,
            UniversalRemoteAccess,
            OsxManager
        }

        public enum ProductTypes
        {
            Free
        }

        public ProductNames Product { get; set; }

        public ProductTypes Type { get; set; }

        /// <summary>
        /// The product the key is for, as shown to the user.
        /// </summary>
        public string GetDescription()
        {
            return Product.ToString();
        }
    }
}
