/*
 * Reads secrets from a Secret Server web service through Windows-authenticated calls and exposes
 * them through the program's secret-server adapter interface. The constructor decides once whether
 * the configured URL points at the Windows-auth endpoint; if it does not, the service is never
 * created and every lookup returns its empty value (null, empty string, empty array or false).
 * Each lookup parses the numeric secret id and calls GetSecretLegacy, SearchSecretsLegacy,
 * SearchFolders or SearchSecrets. The call sits in a loop that runs it again after
 * ValidateTwoFactorCode succeeds, and the method then scans the returned items or summaries.
 * Exceptions from the calls go to SecretServerBusinessLogic and missing results are logged before
 * the method returns its empty value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.SecretServer;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.SSWinAuthWebService101;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer
{
    public class SecretServerWinAuthReader101 : ISecretServerAdapter, IDisposable
    {
        /// <summary>
        /// Passed to SecretServerBusinessLogic.ValidateResult to tag the results it checks.
        /// </summary>
        private const string LogSourceName = "SecretServerWinAuthReader101";

        private readonly CredentialsConnection credentialConnection;
        private readonly SSWinAuthWebService101.SSWinAuthWebService service;
        /// <summary>
        /// Starts true and is cleared only by the constructor when the URL is rejected; the methods
        /// check it together with service being null.
        /// </summary>
        private readonly bool connected = true;

        /// <summary>
        /// The URL must contain "sswinauthwebservice" in any letter case, for example
        /// ".../SSWinAuthWebService.asmx"; any other URL leaves connected false and service null.
        /// </summary>
        public SecretServerWinAuthReader101(CredentialsConnection credentialConnection)
        {
            this.credentialConnection = credentialConnection;

            if (!credentialConnection.SecretServerWebUrl.ToLower().Contains("sswinauthwebservice"))
            {
                connected = false;
                return;
            }

            service = new SSWinAuthWebService101.SSWinAuthWebService();
            service.Url = credentialConnection.SecretServerWebUrl;
            // DefaultNetworkCredentials authenticates as the Windows user running the process, so
            // no username or password is sent from the connection settings.
            service.Credentials = CredentialCache.DefaultNetworkCredentials;
        }

        #region ISecretServerAdapter Members

        public bool IsConnected => connected;

        /// <summary>
        /// Close and Dispose both end up in Dispose(bool), which releases the web service proxy.
        /// </summary>
        public void Close()
        {
            Dispose(true);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Returns null when the adapter is not connected, the id is not an integer or the secret
        /// has no content. A call failure instead returns a result whose ErrorMessage is set, so
        /// callers can tell "nothing found" from "request failed".
        /// </summary>
        public SecretServerGetCredentialsResult GetCredentials(string secretId)
        {
            if (service == null || !connected)
            {
                return null;
            }

            int id;

            if (!int.TryParse(secretId, out id))
            {
                return null;
            }

            GetSecretResult secret;

            var output = new SecretServerGetCredentialsResult();

            // The call runs again only when ValidateResult reports TwoFactorRequired and
            // ValidateTwoFactorCode then returns true; any other outcome, including a refused
            // code, falls through with the last result.
            do
            {
                try
                {
                    secret = service.GetSecretLegacy(id);
                }
                catch (Exception ex)
                {
                    output.ErrorMessage = SecretServerBusinessLogic.GetSecretServerExceptionMessage(ex);
                    return output;
                }

                if (secret == null)
                {
                    output.ErrorMessage = "SecretServerWinAuthReader.GetEntries(), unable to retrieve folders.";
                    return output;
                }
            }
            while (SecretServerBusinessLogic.ValidateResult(secret.Errors, LogSourceName) == SecretServerResult.TwoFactorRequired && ValidateTwoFactorCode());

            if (secret.Secret == null)
            {
                return null;
            }

            var usernameFound = false;
            var domainFound = false;
            var passwordFound = false;

            // A field named by the connection's configured username or domain field locks that
            // value for the rest of the loop. The built-in names set a value without locking it,
            // so a later item can still replace it. Example: with the configured field "Login",
            // items Username=a then Login=b give b.
            foreach (var item in secret.Secret.Items)
            {
                if (!usernameFound && String.Equals(item.FieldName, credentialConnection.SecretServerUsernameField, StringComparison.CurrentCultureIgnoreCase))
                {                    
                    output.Username = item.Value;
                    usernameFound = true;
                }
                else if (!usernameFound)
                {
                    // Built-in username names, compared upper-case: exactly "USERNAME" or anything
                    // beginning with "USER LOGON".
                    if (item.FieldName.ToUpper() == "USERNAME" || item.FieldName.ToUpper().StartsWith("USER LOGON"))
                    {                       
                        output.Username = item.Value;
                    }
                }

                if (!domainFound && String.Equals(item.FieldName, credentialConnection.SecretServerDomainField, StringComparison.CurrentCultureIgnoreCase))
                {
                    output.Domain = item.Value;
                    domainFound = true;
                }
                else if (!domainFound)
                {
                    if (item.FieldName.ToUpper() == "DOMAIN" || item.FieldName.ToUpper() == "MACHINE")
                    {                        
                        output.Domain = item.Value;
                    }
                }

                // Takes the first password item whose name matches the configured password field,
                // ignoring case; if no field is configured, the first password item of any name
                // wins.
                if (item.IsPassword && !passwordFound)
                {
                    if (String.IsNullOrEmpty(credentialConnection.SecretServerPasswordField) || item.FieldName.ToUpper() == credentialConnection.SecretServerPasswordField.ToUpper())
                    {                        
                        output.Password = item.Value;
                        passwordFound = true;
                    }
                    
                }
            }

            return output;
        }

        /// <summary>
        /// Unlike GetCredentials, this looks only at the built-in "DOMAIN" and "MACHINE" names and
        /// ignores the configured domain field.
        /// </summary>
        public string GetDomain(string secretId)
        {
            if (service == null || !connected)
            {
                return string.Empty;
            }

            int id;

            if (!int.TryParse(secretId, out id))
            {
                return string.Empty;
            }

            GetSecretResult secret = null;

            do
            {
                try
                {
                    secret = service.GetSecretLegacy(id);
                }
                catch (Exception ex)
                {
                    // The exception is not returned from here; on a first-attempt failure secret
                    // is still null, so the check below logs it and returns empty.
                    SecretServerBusinessLogic.HandleSecretServerException(ex);
                }

                if (secret == null)
                {
                    LogManager.LogSilentError("SecretServerWinAuthReader.SearchSecrets, unable to retrieve folders.");
                    return String.Empty;
                }
            }
            while (SecretServerBusinessLogic.ValidateResult(secret.Errors, LogSourceName) == SecretServerResult.TwoFactorRequired && ValidateTwoFactorCode());

            if (secret.Secret == null)
            {
                return String.Empty;
            }

            foreach (var item in secret.Secret.Items)
            {
                if (item.FieldName.ToUpper() == "DOMAIN" || item.FieldName.ToUpper() == "MACHINE")
                {
                    return item.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns an empty array when not connected or when any step fails, so callers get no
        /// partial list.
        /// </summary>
        public SecretServerEntry[] GetEntries()
        {
            var output = new List<SecretServerEntry>();

            if (service == null || !connected)
            {
                return output.ToArray();
            }

            SearchFolderResult folders;
            do
            {
                try
                {
                    folders = service.SearchFolders(string.Empty);
                }
                catch (Exception ex)
                {
                    SecretServerBusinessLogic.HandleSecretServerException(ex);
                    return output.ToArray();
                }

                if (folders == null)
                {
                    LogManager.LogSilentError("SecretServerWinAuthReader.GetEntries(), unable to retrieve folders.");
                    return output.ToArray();
                }
            }
            while (SecretServerBusinessLogic.ValidateResult(folders.Errors, LogSourceName) == SecretServerResult.TwoFactorRequired && ValidateTwoFactorCode());

            // Errors left after the two-factor loop are final: the first one is logged and shown
            // to the user, with literal "\n" sequences turned into real line breaks.
            if (folders.Errors != null && folders.Errors.Length > 0)
            {
                LogManager.LogSilentError(folders.Errors[0]);
                UIService.ShowErrorMessage(folders.Errors[0].Replace("\\n", Environment.NewLine));
                return output.ToArray();
            }

            if (folders.Folders == null)
            {
                LogManager.LogSilentError("SecretServerWinAuthReader.GetEntries(), folders.Folders is null.");
                return output.ToArray();
            }

            // Folder ids must be unique, because Dictionary.Add throws on a repeated key.
            // folderNames keeps each folder's short name, because the Name values in
            // folderDictionary are rewritten into full paths below.
            var folderDictionary = new Dictionary<int, SSWinAuthWebService101.Folder>();
            var folderNames = new Dictionary<int, string>();
            foreach (var oneFolder in folders.Folders)
            {
                folderDictionary.Add(oneFolder.Id, oneFolder);
                folderNames.Add(oneFolder.Id, oneFolder.Name);
            }

            // Prefixes each folder with its ancestors' short names, walking up until the parent id
            // is -1 or below, or the parent is not in the list. Example: Root(1, parent -1), A(2,
            // parent 1), B(3, parent 2) makes B "Root\A\B", using the platform separator.
            foreach (var oneFolder in folders.Folders)
            {
                var parentFolderId = oneFolder.ParentFolderId;
                while (parentFolderId > -1)
                {
                    if (folderDictionary.ContainsKey(parentFolderId))
                    {
                        var found = folderDictionary[parentFolderId];
                        oneFolder.Name = folderNames[parentFolderId] + Path.DirectorySeparatorChar + oneFolder.Name;
                        parentFolderId = found.ParentFolderId;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            SearchSecretsResult secrets = null;
            do
            {
                try
                {
                    secrets = service.SearchSecrets(string.Empty, false, true);
                }
                catch (Exception ex)
                {
                    SecretServerBusinessLogic.HandleSecretServerException(ex);
                }

                if (secrets == null)
                {
                    LogManager.LogSilentError("SecretServerWinAuthReader.SearchSecrets, unable to retrieve folders.");
                    return output.ToArray();
                }
            }
            while (SecretServerBusinessLogic.ValidateResult(secrets.Errors, LogSourceName) == SecretServerResult.TwoFactorRequired && ValidateTwoFactorCode());

            if (secrets.SecretSummaries == null)
            {
                LogManager.LogSilentError("SecretServerWinAuthReader.GetEntries(), secrets.SecretSummaries is null.");
                return output.ToArray();
            }

            // A secret whose folder id is not among the returned folders gets an empty folder
            // path, not an error.
            foreach (var secretSummary in secrets.SecretSummaries)
            {
                var folderPath = string.Empty;

                if (folderDictionary.ContainsKey(secretSummary.FolderId))
                {
                    folderPath = folderDictionary[secretSummary.FolderId].Name;
                }

                output.Add(new SecretServerEntry(secretSummary.SecretId, secretSummary.FolderId, secretSummary.SecretName,
                    secretSummary.SecretTypeId, secretSummary.SecretTypeName, folderPath));
            }

            return output.ToArray();
        }

        /// <summary>
        /// An exact name match, ignoring case, beats a partial one, whatever their order. For
        /// "web01" with secrets "Web01-admin" then "Web01", the exact pass picks "Web01"; only if
        /// none matches exactly does the first secret whose name contains the text win.
        /// </summary>
        public string GetIDByName(string secretName)
        {
            if (service == null || !connected)
            {
                return null;
            }

            SearchSecretsResult secrets = null;

            do
            {
                try
                {
                    secrets = service.SearchSecretsLegacy(string.Empty);
                }
                catch (Exception ex)
                {
                    SecretServerBusinessLogic.HandleSecretServerException(ex);
                }

                if (secrets == null)
                {
                    LogManager.LogSilentError("SecretServerWinAuthReader.SearchSecrets, unable to retrieve folders.");
                    // A failed or empty search returns String.Empty here, while the disconnected
                    // and no-match paths return null.
                    return String.Empty;
                }
            }
            while (SecretServerBusinessLogic.ValidateResult(secrets.Errors, LogSourceName) == SecretServerResult.TwoFactorRequired && ValidateTwoFactorCode());

            if (secrets.SecretSummaries == null)
            {
                return String.Empty;
            }

            foreach (var secretSummary in secrets.SecretSummaries)
            {
                if (String.Equals(secretSummary.SecretName, secretName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return secretSummary.SecretId.ToString();
                }
            }

            foreach (var secretSummary in secrets.SecretSummaries)
            {
                if (secretSummary.SecretName.ToUpper().Contains(secretName.ToUpper()))
                {
                    return secretSummary.SecretId.ToString();
                }
            }
            
            return null;
        }

        /// <summary>
        /// Lists every secret with an empty search text and returns the name of the one with this
        /// id, or empty if none has it.
        /// </summary>
        public string GetName(string secretId)
        {
            if (service == null || !connected)
            {
                return string.Empty;
            }

            int id;

            if (!int.TryParse(secretId, out id))
            {
                return string.Empty;
            }

            SearchSecretsResult secrets;
            do
            {
                try
                {
                    secrets = service.SearchSecretsLegacy(string.Empty);
                }
                catch (Exception ex)
                {
                    SecretServerBusinessLogic.HandleSecretServerException(ex);
                    return string.Empty;
                }

                if (secrets == null)
                {
                    LogManager.LogSilentError("SecretServerWinAuthReader.GetEntries(), unable to retrieve folders.");
                    return string.Empty;
                }
            }
            while (SecretServerBusinessLogic.ValidateResult(secrets.Errors, LogSourceName) == SecretServerResult.TwoFactorRequired && ValidateTwoFactorCode());

            if (secrets.SecretSummaries == null)
            {
                return string.Empty;
            }

            foreach (var secretSummary in secrets.SecretSummaries)
            {
                if (secretSummary.SecretId == id)
                {
                    return secretSummary.SecretName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the first item flagged as a password, whatever its field name; the configured
        /// password field is used only by GetCredentials.
        /// </summary>
        public string GetPassword(string secretId)
        {
            if (service == null || !connected)
            {
                return string.Empty;
            }

            int id;

            if (!int.TryParse(secretId, out id))
            {
                return string.Empty;
            }

            GetSecretResult secret;
            do
            {
                try
                {
                    secret = service.GetSecretLegacy(id);
                }
                catch (Exception ex)
                {
                    SecretServerBusinessLogic.HandleSecretServerException(ex);
                    return string.Empty;
                }

                if (secret == null)
                {
                    LogManager.LogSilentError("SecretServerWinAuthReader.GetEntries(), unable to retrieve folders.");
                    return string.Empty;
                }

            }
            while (SecretServerBusinessLogic.ValidateResult(secret.Errors, LogSourceName) == SecretServerResult.TwoFactorRequired && ValidateTwoFactorCode());

            if (secret.Secret == null)
            {
                return string.Empty;
            }
            
            foreach (var item in secret.Secret.Items)
            {
                if (item.IsPassword)
                {
                    return item.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the secret's type name from the summary list, so the secret's own fields are
        /// never fetched.
        /// </summary>
        public string GetTemplate(string secretId)
        {
            if (service == null || !connected)
            {
                return string.Empty;
            }

            int id;

            if (!int.TryParse(secretId, out id))
            {
                return string.Empty;
            }

            SearchSecretsResult secrets;

            do
            {
                try
                {
                    secrets = service.SearchSecretsLegacy(string.Empty);
                }
                catch (Exception ex)
                {
                    SecretServerBusinessLogic.HandleSecretServerException(ex);
                    return string.Empty;
                }

                if (secrets == null)
                {
                    LogManager.LogSilentError("SecretServerWinAuthReader.GetEntries(), unable to retrieve folders.");
                    return string.Empty;
                }
            }
            while (SecretServerBusinessLogic.ValidateResult(secrets.Errors, LogSourceName) == SecretServerResult.TwoFactorRequired && ValidateTwoFactorCode());

            if (secrets.SecretSummaries == null)
            {
                return string.Empty;
            }

            foreach (var secretSummary in secrets.SecretSummaries)
            {
                if (secretSummary.SecretId == id)
                {
                    return secretSummary.SecretTypeName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses only the built-in "USERNAME" or "USER LOGON..." names, not the configured username
        /// field, and returns the first match in item order.
        /// </summary>
        public string GetUserName(string secretId)
        {
            if (service == null || !connected)
            {
                return string.Empty;
            }

            int id;

            if (!int.TryParse(secretId, out id))
            {
                return string.Empty;
            }

            GetSecretResult secret;
            do
            {
                try
                {
                    secret = service.GetSecretLegacy(id);
                }
                catch (Exception ex)
                {
                    SecretServerBusinessLogic.HandleSecretServerException(ex);
                    return string.Empty;
                }

                if (secret == null)
                {
                    LogManager.LogSilentError("SecretServerWinAuthReader.GetEntries(), unable to retrieve folders.");
                    return string.Empty;
                }
            }
            while (SecretServerBusinessLogic.ValidateResult(secret.Errors, LogSourceName) == SecretServerResult.TwoFactorRequired && ValidateTwoFactorCode());			

			if (secret.Secret == null)
			{
                return string.Empty;
			}

            foreach (var item in secret.Secret.Items)
            {
                if (item.FieldName.ToUpper() == "USERNAME" || item.FieldName.ToUpper().StartsWith("USER LOGON"))
                {
                    return item.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The id must be an integer and must appear in the full secret list returned by
        /// SearchSecretsLegacy; a failed request also gives false.
        /// </summary>
        public bool IsSecretIdExists(string secretId)
        {
            if (service == null || !connected)
            {
                return false;
            }

            int id;

            if (!int.TryParse(secretId, out id))
            {
                return false;
            }

            SearchSecretsResult secrets;

            do
            {
                try
                {
                    secrets = service.SearchSecretsLegacy(string.Empty);
                }
                catch (Exception ex)
                {
                    SecretServerBusinessLogic.HandleSecretServerException(ex);
                    return false;
                }

                if (secrets == null)
                {
                    LogManager.LogSilentError("SecretServerWinAuthReader.GetEntries(), unable to retrieve folders.");
                    return false;
                }
            }
            while (SecretServerBusinessLogic.ValidateResult(secrets.Errors, LogSourceName) == SecretServerResult.TwoFactorRequired && ValidateTwoFactorCode());

            if (secrets.SecretSummaries == null)
            {
                return false;
            }

            foreach (var secretSummary in secrets.SecretSummaries)
            {
                if (secretSummary.SecretId == id)
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Keeps asking for a code while GetSecurityCode supplies one. Returns true as soon as the
        /// server accepts a code, and false when GetSecurityCode returns false or the validation
        /// call throws. A rejected code shows an error and asks again, and so does any result other
        /// than Success.
        /// </summary>
        public bool ValidateTwoFactorCode()
        {
            string twoFactorCode;
            while (SecretServerBusinessLogic.GetSecurityCode(out twoFactorCode))
            {
                WebServiceResult result;

                try
                {
                    result = service.ValidateTwoFactor(twoFactorCode);
                }
                catch (Exception ex)
                {
                    SecretServerBusinessLogic.HandleSecretServerException(ex);
                    return false;
                }

                var validateResult = SecretServerBusinessLogic.ValidateResult(result.Errors, LogSourceName);
                switch (validateResult)
                {
                    case SecretServerResult.Success:
                        return true;
                    case SecretServerResult.InvalidTwoFactorCode:
                        UIService.ShowErrorMessage(MsgResources.SecretServerSecurityCodeValidationFailed);
                        break;
                }
            }
            return false;
        }
        #endregion

        protected virtual void Dispose(bool disposing)
        {
            // service is null when the constructor rejected the URL, so the null-conditional call
            // leaves nothing to release in that case.
            service?.Dispose();
        }
    }
}
