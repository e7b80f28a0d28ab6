using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Who holds a right through inheritance, and where it is inherited from, as one line of text.
    /// </summary>
    public class InheritedRoleInfo
    {
        public static readonly InheritedRoleInfo Empty = new InheritedRoleInfo(string.Empty, string.Empty);

        public InheritedRoleInfo(string roles, string source)
        {
            Roles = roles ?? string.Empty;
            Source = source ?? string.Empty;
        }

        public InheritedRoleInfo(SecurityRoleOverride securityRoleOverride, string source)
            : this(LocalizationManager.GetEnumText(securityRoleOverride), source)
        {
        }

        public string Roles { get; }

        public string Source { get; }

        /// <summary>
        /// The roles followed by their source in parentheses, e.g. "Admins (Data source)".
        /// </summary>
        public string Text => string.IsNullOrEmpty(Source) ? Roles : Roles + " (" + Source + ")";
    }
}
