/*
 * Checks a connected server's version against minimum thresholds and sends two-factor validation
 * codes, either as an SMS through a Twilio account or as an email over SMTP. The email paths
 * format a body, build a MailMessage in SendTwoFactorByEmail and send it with DoSendEmail, which
 * configures an SmtpClient from the caller's host, port, SSL flag and optional credentials.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Twilio.Model;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using System;
using System.Net;
using System.Net.Mail;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class RDMSManager
    {
        /// <summary>
        /// Sender used when the caller passes a null fromEmail; an empty string is not replaced.
        /// </summary>
        private const string SOURCE_EMAIL = "noreply@mailer.example";

        /// <summary>
        /// Servers older than the warning version get a message; servers older than the fail
        /// version also make the check return false.
        /// </summary>
        private static readonly Version minimalSupportedServerFailVersion = new Version(2020, 1, 0, 0);
        private static readonly Version minimalSupportedServerWarningVersion = new Version(2020, 1, 0, 0);

        /// <summary>
        /// Returns true when there is nothing to check: no data source, no version, or a string
        /// VersionUtils rejects, so false comes only from a known, too-old version.
        /// </summary>
        public static bool CheckServerVersion(RDMSConnectionDataSource dataSource)
        {
            if (dataSource == null || string.IsNullOrEmpty(dataSource.ServerVersion))
            {
                return true;
            }

            string strServerVersion = dataSource.ServerVersion;
            if (!VersionUtils.IsValid(strServerVersion))
            {
                return true;
            }

            Version serverVersion = new Version(strServerVersion);
            if (!string.IsNullOrEmpty(strServerVersion))
                if (serverVersion < minimalSupportedServerWarningVersion)
                {
                    // The warning is shown before the fail test, so a server below both thresholds
                    // sees the message and then gets false; with both set to 2020.1.0.0, a 2019.4
                    // server hits both.
                    UIService.ShowWarningMessage(string.Format(Properties.MsgResources.DataSourceServerVersionCheckFailled, minimalSupportedServerWarningVersion), false);
                    if (serverVersion < minimalSupportedServerFailVersion)
                        return false;
                }

            return true;
        }

        /// <summary>
        /// Sends the code by email, not SMS: the resource text is formatted with the code and sent
        /// as a non-HTML body.
        /// </summary>
        public static bool SendTwoFactorSmsCode(string host, int port, bool emailEnableSSL, string userName, string password, string twoFactorValidationCode, string specificEmail, string fromEmail)
        {
            string body = string.Format(Properties.MsgResources.YourValidationCodeIsX, twoFactorValidationCode);
            return SendTwoFactorByEmail(host, port, emailEnableSSL, userName, password, specificEmail, body, false, fromEmail);
        }

        /// <summary>
        /// Sends only when account SID, auth token and sender are all non-empty; otherwise no
        /// request is made and a Message carrying an error text is returned instead of null.
        /// </summary>
        public static Message SendTwoFactorSmsTwilio(string twilioAccountSid, string twilioAuthToken, string twilioFrom, Business.TwoFactorInfo twoFactorInfo)
        {
            if (!string.IsNullOrEmpty(twilioAccountSid) && !string.IsNullOrEmpty(twilioAuthToken) && !string.IsNullOrEmpty(twilioFrom))
                return SmsManager.SendSms(twilioAccountSid, twilioAuthToken, twilioFrom, twoFactorInfo);

            return new Message
            {
                ErrorMessage = "Twilio not configured"
            };
        }

        public static bool SendTwoFactorValidationCode(string host, int port, bool emailEnableSSL, string userName, string password, string twoFactorValidationCode, string specificEmail, string fromEmail, bool isPlainText)
        {
            string emailTemplate = "\n<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01//EN\" \"http://www.w3.org/TR/html4/strict.dtd\">\n<html>\n    <body>\n        <p>Your validation code is {0}</p>\n    </body>\n</html>\n";

            string plainTextEmailTemplate = @"Your validation code is {0}";
            // isPlainText picks both the template and the body type: plain text sends the one-line
            // template, otherwise the HTML page goes out with IsBodyHtml set.
            string body = string.Format(isPlainText ? plainTextEmailTemplate : emailTemplate, twoFactorValidationCode);

            return SendTwoFactorByEmail(host, port, emailEnableSSL, userName, password, specificEmail, body, !isPlainText, fromEmail);
        }

        private static bool SendTwoFactorByEmail(string host, int port, bool emailEnableSSL, string userName, string password, string specificEmail, string body, bool isHtmlBody, string fromEmail)
        {
            // Without a recipient no message is built and false is returned.
            if (string.IsNullOrEmpty(specificEmail))
                return false;

            MailMessage mailMessage = new MailMessage();
            mailMessage.From = new MailAddress(fromEmail ?? SOURCE_EMAIL);
            if (!string.IsNullOrEmpty(specificEmail))
                mailMessage.To.Add(new MailAddress(specificEmail));

            mailMessage.Subject = "Daldevel Password Server - Two-Factor validation code";
            mailMessage.IsBodyHtml = isHtmlBody;
            mailMessage.Body = body;
            
            return DoSendEmail(mailMessage, host, port, emailEnableSSL, userName, password);
        }

        /// <summary>
        /// Returns true once Send completes; an exception from SmtpClient.Send reaches the caller
        /// instead of becoming false.
        /// </summary>
        private static bool DoSendEmail(MailMessage mailMessage, string host, int port, bool emailEnableSSL, string userName, string password)
        {
            SmtpClient smtpClient = new SmtpClient(host, port);
            smtpClient.UseDefaultCredentials = false;
            smtpClient.EnableSsl = emailEnableSSL;
            // Without a user name the client sends with no credentials, since default credentials
            // were switched off above.
            if (!string.IsNullOrEmpty(userName))
                smtpClient.Credentials = new NetworkCredential(userName, password);

            smtpClient.Send(mailMessage);
            return true;
        }
    }
}
