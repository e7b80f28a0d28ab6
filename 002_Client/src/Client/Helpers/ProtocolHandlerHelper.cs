/*
 * Opens mailto and skype URIs with xdg-open, escaping each part first. Any failure to start the
 * process is ignored, so nothing is reported when no handler exists.
 */
using System;
using System.Diagnostics;

namespace Client.Helpers
{
    public static class ProtocolHandlerHelper
    {
        public static void MailTo(string email, string subject, string body)
        {
            var url = string.Empty;

            if( !string.IsNullOrEmpty(subject) )
                url += "subject=" + Uri.EscapeDataString(subject);

            if( !string.IsNullOrEmpty(body) )
            {
                if( !string.IsNullOrEmpty(url) )
                    url += "&";

                url += "body=" + Uri.EscapeDataString(body);
            }

            // With only the subject "Hi there", the query becomes "?subject=Hi%20there" after the
            // escaped address. With neither subject nor body, the URI ends in a bare "?".
            url = "mailto:" + Uri.EscapeUriString(email ?? string.Empty) + "?" + url;

            try
            {
                Process.Start("xdg-open", url);
            }
            catch
            {
            }
        }

        public static void Skype(string skypeID)
        {
            var url = string.Format("skype:{0}?call", Uri.EscapeUriString(skypeID));

            try
            {
                Process.Start("xdg-open", url);
            }
            catch
            {
            }
        }
    }
}
