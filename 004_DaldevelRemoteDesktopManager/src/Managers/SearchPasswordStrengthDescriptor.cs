namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The password strength criterion. The search has no strength to compare with in this
    /// version, so, as the base descriptor, it matches none.
    /// </summary>
    public class SearchPasswordStrengthDescriptor : SearchDescriptor
    {
        public SearchPasswordStrengthDescriptor()
        {
            this.SearchItemType = SearchItemType.PasswordStrength;
        }
    }
}
