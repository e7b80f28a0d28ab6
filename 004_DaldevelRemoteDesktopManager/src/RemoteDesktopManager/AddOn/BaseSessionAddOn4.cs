namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// A session add-on that also reads the credentials back from its settings; by default it
    /// holds none.
    /// </summary>
    public abstract class BaseSessionAddOn4 : BaseSessionAddOn3, ISessionAddOn4
    {
        public virtual string GetDomain(string properties)
        {
            return string.Empty;
        }

        public virtual string GetPassword(string properties)
        {
            return string.Empty;
        }

        public virtual string GetUserName(string properties)
        {
            return string.Empty;
        }
    }
}
