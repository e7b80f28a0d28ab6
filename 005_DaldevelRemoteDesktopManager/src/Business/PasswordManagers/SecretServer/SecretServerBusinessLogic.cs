/*
 * Turns errors from the password server's web service into user-facing results. Exceptions are
 * logged silently, then classified by searching their message for " 404:" or " 403:".
 * GetSecretServerExceptionMessage only returns the matching text, while
 * HandleSecretServerException shows it and returns a SecretServerResult. ValidateResult maps the
 * error strings in a reply onto results, and GetSecurityCode prompts the user for a two-factor
 * code.
 */
using System;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.SSWebService101;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer
{
    public static class SecretServerBusinessLogic
    {
        public static string GetSecretServerExceptionMessage(Exception exception)
        {
            LogManager.LogSilentError(exception);
            // The match includes the leading space and the trailing colon, so a message must
            // contain " 404:" literally; a bare "404" falls through to the generic text.
            if (exception.Message.Contains(" 404:"))
            {
                return MsgResources.TheServiceUrlProvidedForYourSecretServerIsInvalid;
            }

            if (exception.Message.Contains(" 403:"))
            {
                return MsgResources.SecretServerUnauthorizedException;
            }

            // Any other failure appends the raw exception message on a new line after the generic
            // text.
            return MsgResources.SecretServerReturnedAnError + "\r\n" + exception.Message;
        }

        public static bool GetSecurityCode(out string key)
        {
            var security = UIService.ShowGoogleAuthenticatorLogin(UIResources.lblSecretServer);
            // An empty passphrase counts the same as cancelling: the caller gets false and an
            // empty key.
            if (security.Canceled || string.IsNullOrEmpty(security.Passphrase))
            {
                key = string.Empty;
                return false;
            }
            else
            {
                key = security.Passphrase;
                return true;
            }
        }

        public static SecretServerResult HandleSecretServerException(Exception exception)
        {
            LogManager.LogSilentError(exception);
            if (exception.Message.Contains(" 404:"))
            {
                UIService.ShowErrorMessage(MsgResources.TheServiceUrlProvidedForYourSecretServerIsInvalid);
                return SecretServerResult.ServerSettingsError;
            }
            else if (exception.Message.Contains(" 403:"))
            {
                UIService.ShowErrorMessage(MsgResources.SecretServerUnauthorizedException);
                return SecretServerResult.Unauthorized;
            }
            else
            {
                UIService.ShowErrorMessage(MsgResources.SecretServerReturnedAnError, exception.Message);
                return SecretServerResult.InvalidResponseError;
            }
        }

        public static SecretServerResult ValidateResult(string[] errors, string logSource)
        {
            // Errors must not be null, or Length throws; an empty array means success.
            if (errors.Length == 0)
            {
                return SecretServerResult.Succeeded;
            }

            // Errors are checked in order and the first recognized one returns at once, matched
            // case-insensitively through ToLower. Errors that are not recognized are only logged,
            // and InvalidResponseError results if none matches. For example, ["Timeout", "Login
            // failed."] logs both and returns Unauthorized.
            foreach (var error in errors)
            {
                LogManager.LogInfo($"{logSource}::{error}");
                switch (error.ToLower())
                {
                    case "login failed.":
                        // Only a login failure shows a message; the two-factor cases return
                        // without showing anything.
                        ShowSecretServerError(MsgResources.LoginFailed, error);
                        return SecretServerResult.Unauthorized;
                    case "login failed: two factor validation required prior to making windows authenticated web service calls.":
                        return SecretServerResult.TwoFactorValidationRequired;
                    case "invalid google authenticator pin code.":
                        return SecretServerResult.InvalidGoogleAuthenticatorPinCode;
                }
            }

            return SecretServerResult.InvalidResponseError;
        }

        static void ShowSecretServerError(string errorMessage, string originalMessage)
        {
            UIService.ShowErrorMessage(errorMessage, originalMessage);
        }
    }
}
