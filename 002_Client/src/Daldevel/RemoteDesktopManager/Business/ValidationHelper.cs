using System;
using System.Net.Mail;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Checks of what users type as an email address or a web address.
    /// </summary>
    public static class ValidationHelper
    {
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            try
            {
                return new MailAddress(email.Trim()).Address == email.Trim();
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// An absolute http or https address.
        /// </summary>
        public static bool IsValidWebUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Tells the user when the address is not a valid http or https one.
        /// </summary>
        public static bool IsValidWebUrlWithMessage(string url)
        {
            if (IsValidWebUrl(url))
            {
                return true;
            }

            UIService.ShowErrorMessage(MsgResources.TheHostRequiresAValidHttpOrHttpsUrl);
            return false;
        }
    }
}
