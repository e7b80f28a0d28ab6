namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The values of a delete filter's Scope: which repositories' history is deleted.
    /// </summary>
    public static class DeleteHistoryScope
    {
        public const string AllExceptPrivateVaultAndRepository = "AllExceptPrivateVaultAndRepository";
        public const string AllRepository = "AllRepository";
        public const string JumpListOnly = "JumpListOnly";
        public const string PrivateVault = "PrivateVault";
        public const string SpecificRepository = "SpecificRepository";
    }
}
