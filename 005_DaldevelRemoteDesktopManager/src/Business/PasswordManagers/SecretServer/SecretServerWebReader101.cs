/*
 * Logs in to a Secret Server web service through the SSWebService client and reads secrets,
 * folders and their fields for the connection described by a CredentialsConnection. The
 * constructor does the whole login, with up to three credential attempts. It creates the service
 * client, gets a credential from PasswordSecretServerResolver, and calls GetToken, which stores
 * the resulting authenticateResult. Every read method then passes that result's Token to the
 * service. Each reader first checks that the service exists, that authentication succeeded, and
 * (where an id is taken) that the id parses as an integer, and returns an empty value otherwise.
 * Dispose releases the service client.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business.SecretServer;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.SSWebService101;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer
{
    /// <summary>
    /// Every read goes through the service and authenticateResult fields set during construction.
    /// An instance whose login failed stays usable but returns only empty results.
    /// </summary>
    public class SecretServerWebReader101 : ISecretServerAdapter, IDisposable
    {
        #region Variables

        /// <summary>
        /// Supplies the service URL and the configured username, domain and password field names
        /// that GetCredentials matches against.
        /// </summary>
        private readonly CredentialsConnection credentialConnection;

        /// <summary>
        /// The credential from the resolver. It also carries an AuthenticateResult that GetToken
        /// tries to reuse before logging in again, and that GetToken refreshes after a fresh login.
        /// </summary>
        private readonly SecretServerCredential secretServerCredential;

        /// <summary>
        /// Stays null when the URL contains "sswinauthwebservice" or is malformed, so every reader
        /// falls back to its empty value.
        /// </summary>
        private readonly SSWebService service;

        /// <summary>
        /// Null until GetToken runs, and possibly holding a result with errors after a failed
        /// login. Readers act only when it is non-null with an empty Errors array.
        /// </summary>
        private SecretServerAuthenticateResult authenticateResult;

        #endregion

        /// <summary>
        /// Tries up to three times to get a credential and a valid token, showing a message for
        /// each failed attempt.
        /// </summary>
        public SecretServerWebReader101(CredentialsConnection credentialConnection)
        {
            this.credentialConnection = credentialConnection;
            // The check ignores case through ToLower, so such URLs leave both service and
            // authenticateResult null, and IsConnected reports false.
            if (credentialConnection.SecretServerWebUrl != null && credentialConnection.SecretServerWebUrl.ToLower().Contains("sswinauthwebservice"))
            {
                this.authenticateResult = null;
                return;
            }
            
            // A null, empty or malformed URL is caught here.
            if (string.IsNullOrEmpty(credentialConnection.SecretServerWebUrl) || !Uri.IsWellFormedUriString(credentialConnection.SecretServerWebUrl, UriKind.RelativeOrAbsolute))
            {
                this.authenticateResult = null;
                LogManager.LogInfo("SecretServerWebReader - invalid url format");
                return;
            }
            
            this.service = new SSWebService()
            {
                Url = credentialConnection.SecretServerWebUrl
            };

            // Counts attempts, and is raised only after a credential was obtained. A missing
            // credential ends construction at once instead of using up an attempt.
            int i = 0;

            this.authenticateResult = null;

            while (i < 3)
            {
                // Cleared first so that a resolver exception leaves it null and ends the
                // constructor below.
                this.secretServerCredential = null;
                
                try
                {
                    this.secretServerCredential = PasswordSecretServerResolver.GetCredential(credentialConnection);
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                    UIService.ShowMessage(ex.Message);
                }

                // Reached when the resolver returned nothing or threw. Construction ends without
                // the three-attempts log line.
                if (this.secretServerCredential == null)
                {
                    return;
                }

                i++;
                // GetToken also sets authenticateResult, which decides IsConnected after
                // construction.
                var result = GetToken(this.secretServerCredential);

                switch (result)
                {
                    case SecretServerResult.Success:
                        // Replaces the stored entry with this credential, whose AuthenticateResult
                        // GetToken has just set, so a later construction can try the cached token
                        // first.
                        PasswordSecretServerResolver.RemoveDatabase(credentialConnection);
                        PasswordSecretServerResolver.AddDatabase(credentialConnection, this.secretServerCredential);
                        return;
                    case SecretServerResult.AccessDenied:
                        UIService.ShowErrorMessage(MsgResources.AccessDenied);
                        break;
                    case SecretServerResult.LoginFailed:
                        UIService.ShowErrorMessage(MsgResources.LoginFailed);
                        break;
                    case SecretServerResult.InvalidURL:
                        UIService.ShowErrorMessage(MsgResources.TheServerUrlIsInvalid);
                        break;
                    case SecretServerResult.Error:
                        UIService.ShowErrorMessage(MsgResources.UnknownError);
                        break;
                    case SecretServerResult.OATHCodeFailed:
                        UIService.ShowErrorMessage(MsgResources.VerificationCodeFailed);
                        break;
                    case SecretServerResult.OATHCodeNeeded:
                        UIService.ShowErrorMessage(MsgResources.VerificationCodeNeeded);
                        break;
                    // Unknown shows no message but still drops the stored entry below.
                    case SecretServerResult.Unknown:
                        break;
                }

                // Every non-success result drops the stored entry before the next attempt. For
                // example, three LoginFailed results give three messages, three removals, and then
                // the log line below.
                PasswordSecretServerResolver.RemoveDatabase(credentialConnection);
            }

            // authenticateResult may still hold the last failing result here. Its errors keep
            // IsConnected false.
            LogManager.LogInfo("SecretServerWebReader - three invalid attempts, exiting");
        }

        /// <summary>
        /// False both before any login and after a login that returned errors.
        /// </summary>
        public bool IsConnected => this.authenticateResult != null && this.authenticateResult.Errors.Length == 0;

        /// <summary>
        /// Same effect as Dispose: it releases the service client.
        /// </summary>
        public void Close()
        {
            this.Dispose(true);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Reads a full secret. Returns null when not connected or when the id is not an integer.
        /// Throws UserCancelConnectionException when the user declines a check-in, when a check-in
        /// fails, or when a required comment is left empty. Otherwise it returns a result that is
        /// empty, holds only an ErrorMessage, or is filled from the secret's fields.
        /// </summary>
        public SecretServerGetCredentialsResult GetCredentials(string secretId)
        {
            if (this.service == null)
            {
                return null;
            }

            if (this.authenticateResult == null || this.authenticateResult.Errors.Length != 0)
            {
                return null;
            }

            if (!int.TryParse(secretId, out var id))
            {
                return null;
            }

            // Check-out status is fetched before the secret so another user's check-out can be
            // resolved first. The same status also feeds the CHECKOUT message further down.
            var getCheckOutStatusResult = this.service.GetCheckOutStatus(this.authenticateResult.Token, id);

            if (getCheckOutStatusResult.IsCheckedOut)
            {
                var userInfo = this.service.WhoAmI(this.authenticateResult.Token);

                if (userInfo != null)
                {
                    // Only a check-out by a different user triggers the prompt. If WhoAmI returns
                    // null, the secret is requested anyway.
                    if (userInfo.UserId != getCheckOutStatusResult.CheckOutUserId)
                    {
                        // The remaining minutes become a TimeSpan for display. For example, 90
                        // minutes becomes TimeSpan 01:30:00 before FormatManager formats it.
                        var timeString = FormatManager.FormatTimeSpan(TimeSpan.FromMinutes(getCheckOutStatusResult.CheckOutMinutesRemaining));
                        
                        if (UIService.ShowYesNoQuestionMessage(string.Format(MsgResources.ThisSecretServerCredentialIsCurrentlyCheckedOutByXForYDoYouWishToCheckInTheCredential,
                            getCheckOutStatusResult.CheckOutUserDisplayName, timeString))  == DialogResult.Yes)
                        {
                            // Checking in takes the secret back from the other user. Any error in
                            // the check-in result cancels the connection.
                            var checkInResult = this.service.CheckIn(this.authenticateResult.Token, id);

                            if (checkInResult.Errors.Length != 0)
                            {
                                UIService.ShowErrorMessage(MsgResources.TheCheckInFailedMakeSureYouHaveSufficientPermissions);
                                throw new UserCancelConnectionException();
                            }
                        }
                        else
                        {
                            // Declining the prompt cancels the connection, so callers must handle
                            // this exception rather than expect a null.
                            throw new UserCancelConnectionException();
                        }
                    }
                }
            }

            var result = this.service.GetSecret(this.authenticateResult.Token, id, true, null);

            // A CHECKOUT error gives an empty result after the message. The name and time shown
            // come from the status fetched before GetSecret.
            if (result.SecretError != null && result.SecretError.ErrorCode == "CHECKOUT")
            {
                var timeString = FormatManager.FormatTimeSpan(TimeSpan.FromMinutes(getCheckOutStatusResult.CheckOutMinutesRemaining));
                UIService.ShowErrorMessage(
                    string.Format(MsgResources.YouCannotAccessThisSecretServerCredentialAsItIsCurrentlyCheckedOutByXForY,
                        getCheckOutStatusResult.CheckOutUserDisplayName, timeString));
                return new SecretServerGetCredentialsResult();
            }

            // A comment is asked for at most once. The loop breaks after the second GetSecret, and
            // the errors of that second call are not examined here; only its SecretError is
            // checked below.
            foreach (var error in result.Errors)
            {
                if (result.SecretError != null )
                {
                    // Either the server error code or the wording of any listed error can signal
                    // that a comment is required.
                    if (result.SecretError.ErrorCode == "COMMENT" || error.Contains("requires a comment"))
                    {
                        var comment = UIService.GetSecretServerCommentary();

                        if (string.IsNullOrEmpty(comment))
                        {
                            throw new UserCancelConnectionException();
                        }
                        
                        var codeResponse = new CodeResponse { ErrorCode = result.SecretError.ErrorCode, Comment = comment };

                        // Starts from an empty array and appends one response, so the retry sends
                        // a single CodeResponse carrying the server's error code and the user's
                        // text.
                        var codeResponses = new CodeResponse[0];
                        
                        codeResponses = ArrayUtils.AddToArray(codeResponses, codeResponse);

                        result = this.service.GetSecret(this.authenticateResult.Token, id, true, codeResponses);
                        break;
                    }
                }
            }

            SecretServerGetCredentialsResult secretServerGetCredentialsResult = new SecretServerGetCredentialsResult();

            // An error that remains, including one from the retry, is passed back only as
            // ErrorMessage, with no credential fields.
            if (result.SecretError != null)
            {
                secretServerGetCredentialsResult.ErrorMessage = result.SecretError.ErrorMessage;
                return secretServerGetCredentialsResult;
            }
            if (result.Secret == null)
            {
                return secretServerGetCredentialsResult;
            }
            // Each flag locks its field once the configured field name matched, so later items
            // cannot overwrite it.
            var usernameAlreadyFound = false;
            var domainAlreadyFound = false;
            var passwordAlreadyFound = false;

            foreach (var secretItem in result.Secret.Items)
            {
                // The configured name wins and locks the username. The built-in names USERNAME or
                // "USER LOGON…" fill it without locking. For example, with the configured field
                // "Login" and items Username=a then Login=b, the username is first a and then b,
                // locked.
                if (!usernameAlreadyFound && string.Equals(secretItem.FieldName, this.credentialConnection.SecretServerUsernameField, StringComparison.CurrentCultureIgnoreCase))
                {
                    secretServerGetCredentialsResult.Username = secretItem.Value;
                    usernameAlreadyFound = true;
                }
                else if(!usernameAlreadyFound)
                {
                    if (secretItem.FieldName.ToUpper() == "USERNAME" || secretItem.FieldName.ToUpper().StartsWith("USER LOGON"))
                    {
                        secretServerGetCredentialsResult.Username = secretItem.Value;
                    }
                }

                // Same scheme for the domain: the configured field locks it, while DOMAIN or
                // MACHINE fill it without locking.
                if (!domainAlreadyFound && string.Equals(secretItem.FieldName, this.credentialConnection.SecretServerDomainField, StringComparison.CurrentCultureIgnoreCase))
                {
                    secretServerGetCredentialsResult.Domain = secretItem.Value;
                    domainAlreadyFound = true;
                }
                else if(!domainAlreadyFound)
                {
                    if (secretItem.FieldName.ToUpper() == "DOMAIN" || secretItem.FieldName.ToUpper() == "MACHINE")
                    {
                        secretServerGetCredentialsResult.Domain = secretItem.Value;
                    }
                }

                // A password item named PRIVATE KEY PASSPHRASE always goes to PrivateKeyPassword,
                // and a later one overwrites it. Other password items fill Password only once:
                // either the first password item at all when no password field is configured, or
                // the first whose name matches the configured one, ignoring case.
                if (secretItem.IsPassword)
                {
                    if (secretItem.FieldName.ToUpper() == "PRIVATE KEY PASSPHRASE")
                    {
                        secretServerGetCredentialsResult.PrivateKeyPassword = secretItem.Value;
                    }
                    else if(!passwordAlreadyFound)
                    {
                        if (string.IsNullOrEmpty(this.credentialConnection.SecretServerPasswordField) || secretItem.FieldName.ToUpper() == this.credentialConnection.SecretServerPasswordField.ToUpper())
                        {
                            secretServerGetCredentialsResult.Password = secretItem.Value;
                            passwordAlreadyFound = true;
                        }
                    }
                }
                
                // A PRIVATE KEY item that is a file with an item id is downloaded separately. Its
                // bytes are turned into text through StringUtils.FromBytes.
                if (secretItem.FieldName.ToUpper() == "PRIVATE KEY" && secretItem.IsFile && secretItem.Id.HasValue)
                {
                    var fileAttachment = this.service.DownloadFileAttachmentByItemId(this.authenticateResult.Token, id, secretItem.Id.Value);

                    if (fileAttachment != null)
                    {
                        secretServerGetCredentialsResult.PrivateKey = StringUtils.FromBytes(fileAttachment.FileAttachment);
                    }
                }   
            }

            return secretServerGetCredentialsResult;
        }

        /// <summary>
        /// Returns the first DOMAIN or MACHINE item of the secret read through GetSecretLegacy,
        /// ignoring the configured domain field. Every failure gives an empty string.
        /// </summary>
        public string GetDomain(string secretId)
        {
            if (this.service == null)
            {
                return string.Empty;
            }

            if (this.authenticateResult == null || this.authenticateResult.Errors.Length != 0)
            {
                return string.Empty;
            }

            if (!int.TryParse(secretId, out var id))
            {
                return string.Empty;
            }

            var result = this.service.GetSecretLegacy(this.authenticateResult.Token, id);

            if (result.Secret == null)
            {
                return string.Empty;
            }

            foreach (var secretItem in result.Secret.Items)
            {
                if (secretItem.FieldName.ToUpper() == "DOMAIN" || secretItem.FieldName.ToUpper() == "MACHINE")
                {
                    return secretItem.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Lists every secret the search returns together with the full path of its folder. A
        /// search error is logged and shown, but whatever the server returned is still processed.
        /// </summary>
        public SecretServerEntry[] GetEntries()
        {
            var entries = new List<SecretServerEntry>();

            if (!IsConnected)
                return entries.ToArray();
            if (this.service == null)
                return entries.ToArray();

            var searchFolderResult = this.service.SearchFolders(this.authenticateResult.Token, string.Empty);

            if (searchFolderResult.Errors.Length != 0)
            {
                LogManager.LogSilentError(searchFolderResult.Errors[0]);
                UIService.ShowErrorMessage(searchFolderResult.Errors[0].Replace("\\n", Environment.NewLine));
            }

            var folders = new Dictionary<int, Folder>();

            if (searchFolderResult.Folders != null)
            {
                // All folders go into the dictionary before any path is built, so every parent
                // lookup below can find its folder. A repeated folder id would make Add throw.
                foreach (var folder in searchFolderResult.Folders)
                    folders.Add(folder.Id, folder);

                foreach (var folder in searchFolderResult.Folders)
                {
                    var parentFolderId = folder.ParentFolderId;

                    // Walks up through parents, prefixing each one's name, until a parent id below
                    // zero or a parent not in the list. The names are changed in place, so the
                    // dictionary ends up holding paths.
                    while (parentFolderId > -1)
                    {
                        if (folders.ContainsKey(parentFolderId))
                        {
                            var parentFolder = folders[parentFolderId];

                            // Only the last separator segment of a parent is used, because the
                            // parent may already have been expanded into a full path earlier in
                            // this loop. Using the whole name would repeat ancestors. For example,
                            // a B already turned into "A\B" adds only "B", and the walk then adds
                            // A itself.
                            var splittedName = parentFolder.Name.Split(Path.DirectorySeparatorChar);

                            if (splittedName.Any() == false)
                            {
                                break;
                            }

                            // For example, with A at the root, B under A and C under B, processed
                            // in that order, B becomes "A\B". C then takes "B" from that path,
                            // giving "B\C", and then "A", giving "A\B\C".
                            var parentDirectoryName = splittedName[splittedName.Count() - 1];
                            folder.Name = parentDirectoryName + Path.DirectorySeparatorChar + folder.Name;
                            parentFolderId = parentFolder.ParentFolderId;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            var searchSecretsResult = this.service.SearchSecrets(this.authenticateResult.Token, string.Empty, false, true);

            if (searchSecretsResult.Errors.Length != 0)
            {
                LogManager.LogSilentError(searchSecretsResult.Errors[0]);
                UIService.ShowErrorMessage(searchSecretsResult.Errors[0].Replace("\\n", Environment.NewLine));
            }

            // No summaries means an empty array, even though folders were read.
            if (searchSecretsResult.SecretSummaries == null)
            {
                return entries.ToArray();
            }

            foreach (var secretListItem in searchSecretsResult.SecretSummaries)
            {
                var folderName = string.Empty;

                // A secret whose folder is not in the folder list gets an empty folder name.
                if (folders.ContainsKey(secretListItem.FolderId))
                {
                    folderName = folders[secretListItem.FolderId].Name;
                }

                entries.Add(new SecretServerEntry(secretListItem.SecretId, secretListItem.FolderId, secretListItem.SecretName, secretListItem.SecretTypeId, secretListItem.SecretTypeName, folderName));
            }

            return entries.ToArray();
        }

        /// <summary>
        /// An exact name match, ignoring case, beats a partial match. Otherwise, the first secret
        /// whose name contains the text is returned. Null means no match.
        /// </summary>
        public string GetIDByName(string secretName)
        {
            // Here the login is checked before the service, the reverse of the other readers, but
            // either failure returns null.
            if (this.authenticateResult == null || this.authenticateResult.Errors.Length != 0)
            {
                return null;
            }

            if (this.service == null)
                return null;

            var result = this.service.SearchSecrets(this.authenticateResult.Token, string.Empty, false, true);

            if (result.SecretSummaries == null)
            {
                return null;
            }

            // The exact pass runs over the whole list first. So a search for "web" returns the
            // secret named WEB even when "Webserver" comes earlier in the list.
            foreach (var secretListItem in result.SecretSummaries)
            {
                if (secretListItem.SecretName.ToUpper() == secretName.ToUpper())
                {
                    // Ids are formatted with the invariant culture so they parse back with
                    // int.TryParse in the other readers.
                    return secretListItem.SecretId.ToString(CultureInfo.InvariantCulture);
                }
            }

            foreach (var secretListItem in result.SecretSummaries)
            {
                if (secretListItem.SecretName.ToUpper().Contains(secretName.ToUpper()))
                {
                    return secretListItem.SecretId.ToString(CultureInfo.InvariantCulture);
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the name by scanning the full secret list from SearchSecrets on every call. An id
        /// that is not found gives an empty string.
        /// </summary>
        public string GetName(string secretId)
        {
            if (this.service == null)
            {
                return string.Empty;
            }

            if (this.authenticateResult == null || this.authenticateResult.Errors.Length != 0)
            {
                return string.Empty;
            }

            if (!int.TryParse(secretId, out var id))
            {
                return string.Empty;
            }

            var result = this.service.SearchSecrets(this.authenticateResult.Token, string.Empty, false, true);

            if (result.SecretSummaries == null)
            {
                return string.Empty;
            }

            foreach (var secretListItem in result.SecretSummaries)
            {
                if (secretListItem.SecretId == id)
                {
                    return secretListItem.SecretName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the value of the first item flagged as a password, read through GetSecretLegacy.
        /// Unlike GetCredentials, it ignores the configured password field and the private key
        /// passphrase rule.
        /// </summary>
        public string GetPassword(string secretId)
        {
            if (this.service == null)
            {
                return string.Empty;;
            }

            if (this.authenticateResult == null || this.authenticateResult.Errors.Length != 0)
            {
                return string.Empty;;
            }

            if (!int.TryParse(secretId, out var id))
            {
                return string.Empty;
            }

            var result = this.service.GetSecretLegacy(this.authenticateResult.Token, id);

            if (result.Secret == null)
            {
                return string.Empty;
            }

            foreach (var secretItem in result.Secret.Items)
            {
                if (secretItem.IsPassword)
                {
                    return secretItem.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the secret's type name from the search summaries, not from the secret itself.
        /// </summary>
        public string GetTemplate(string secretId)
        {
            if (this.service == null)
            {
                return string.Empty; ;
            }

            if (this.authenticateResult == null || this.authenticateResult.Errors.Length != 0)
            {
                return string.Empty; ;
            }

            if (!int.TryParse(secretId, out var id))
            {
                return string.Empty;
            }

            var result = this.service.SearchSecrets(this.authenticateResult.Token, string.Empty, false, true);

            if (result.SecretSummaries == null)
            {
                return string.Empty;
            }

            foreach (var secretListItem in result.SecretSummaries)
            {
                if (secretListItem.SecretId == id)
                {
                    return secretListItem.SecretTypeName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses the same built-in username field names as the fallback in GetCredentials, but never
        /// the configured field.
        /// </summary>
        public string GetUserName(string secretId)
        {
            if (this.service == null)
            {
                return string.Empty;
            }

            if (this.authenticateResult == null || this.authenticateResult.Errors.Length != 0)
            {
                return string.Empty;
            }

            if (!int.TryParse(secretId, out var id))
            {
                return string.Empty;
            }

            var result = this.service.GetSecretLegacy(this.authenticateResult.Token, id);

            // The only legacy reader that logs and shows a SecretError. The others return empty
            // without a message.
            if (result.SecretError != null)
            {
                LogManager.LogSilentError($"SecretServer returned error {result.SecretError.ErrorMessage}");
                UIService.ShowErrorMessage(result.SecretError.ErrorMessage);
                return string.Empty;
            }

            if (result.Secret == null)
            {
                return string.Empty;
            }

            foreach (var secretItem in result.Secret.Items)
            {
                if (secretItem.FieldName.ToUpper() == "USERNAME" || secretItem.FieldName.ToUpper().StartsWith("USER LOGON"))
                {
                    return secretItem.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks existence by scanning the search results. Ids the search does not return count as
        /// missing.
        /// </summary>
        public bool IsSecretIdExists(string secretId)
        {
            if (this.service == null)
            {
                return false;
            }

            if (this.authenticateResult == null || this.authenticateResult.Errors.Length != 0)
            {
                return false;
            }

            if (!int.TryParse(secretId, out var id))
            {
                return false;
            }

            var result = this.service.SearchSecrets(this.authenticateResult.Token, string.Empty, false, true);

            if (result.SecretSummaries == null)
            {
                return false;
            }

            foreach (var secretListItem in result.SecretSummaries)
            {
                if (secretListItem.SecretId == id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The disposing flag is not consulted. The service client is disposed when it exists.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.service?.Dispose();
        }

        /// <summary>
        /// Gets a token from the credential, either by reusing the cached AuthenticateResult when
        /// the server still accepts its token, or by logging in again. The result is stored in
        /// authenticateResult.
        /// </summary>
        private SecretServerResult GetToken(SecretServerCredential secretServerCredentials)
        {
            if (this.service == null)
            {
                return SecretServerResult.Error;
            }

            try
            {
                if (secretServerCredentials.AuthenticateResult != null)
                {
                    if (secretServerCredentials.AuthenticateResult.Errors.Length == 0)
                    {
                        // Reusing the cached token avoids a new login when GetTokenIsValid reports
                        // no errors. If the token is rejected, the code falls through to a full
                        // login.
                        if (this.service.GetTokenIsValid(secretServerCredentials.AuthenticateResult.Token).Errors.Length == 0)
                        {
                            this.authenticateResult = secretServerCredentials.AuthenticateResult;
                            return SecretServerResult.Success;
                        }
                    }
                }

                // A non-empty RadiusPassword selects the RADIUS login; otherwise the plain
                // username and password login is used. Either way the raw service result is
                // wrapped in a SecretServerAuthenticateResult.
                this.authenticateResult = string.IsNullOrEmpty(secretServerCredentials.RadiusPassword) ? new SecretServerAuthenticateResult(this.service.Authenticate(secretServerCredentials.UserName, secretServerCredentials.Password, secretServerCredentials.Organization, secretServerCredentials.Domain)) : new SecretServerAuthenticateResult(this.service.AuthenticateRADIUS(secretServerCredentials.UserName, secretServerCredentials.Password, secretServerCredentials.Organization, secretServerCredentials.Domain, secretServerCredentials.RadiusPassword));
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e);

                // An exception whose message contains " 404:" is treated as a bad service URL. Any
                // other exception shows its own message and gives Error.
                if (e.Message.Contains(" 404:"))
                {
                    UIService.ShowErrorMessage("The service URL provided for your Secret Server is invalid.");
                    return SecretServerResult.InvalidURL;
                }
                else
                {
                    UIService.ShowErrorMessage(e.Message);
                }

                return SecretServerResult.Error;
            }

            if (this.authenticateResult != null)
            {
                if (this.authenticateResult.Errors.Length == 0)
                {
                    // Caches the new result on the credential, so the constructor can store it
                    // with the entry for reuse.
                    secretServerCredential.AuthenticateResult = this.authenticateResult;
                    return SecretServerResult.Success;
                }

                foreach (var error in this.authenticateResult.Errors)
                {
                    LogManager.LogInfo($"SecretServerWebReader::{error}");

                    // Only the exact text "Login failed." maps to LoginFailed, and errors are
                    // logged one by one until it is found. Any other error text gives Error, which
                    // the constructor shows as an unknown error.
                    if (string.CompareOrdinal(error, "Login failed.") == 0)
                    {
                        return SecretServerResult.LoginFailed;
                    }
                }
            }

            return SecretServerResult.Error;
        }
    }
}
