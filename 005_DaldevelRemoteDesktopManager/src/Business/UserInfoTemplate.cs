namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The settings a new user of a data source starts with.
    /// </summary>
    public class UserInfoTemplate
    {
        public CustomSecurity CustomSecurity { get; set; } = new CustomSecurity();

        public UserLicenceTypeMode UserLicenceType { get; set; }

        public UserType UserType { get; set; }
    }
}
