/*
 * Holds what a scan of an HTML login form found: a found flag, the form id, and the ids of its
 * user name, password and submit controls.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public class HtmlDiscoverResult
    {
        public bool Discovered { get; set; }

        public string FormId { get; set; }

        public string PasswordControlId { get; set; }

        public string SubmitControlId { get; set; }

        public string[] SubmitControlIds { get; set; }

        public string UserNameControlId { get; set; }
    }
}
