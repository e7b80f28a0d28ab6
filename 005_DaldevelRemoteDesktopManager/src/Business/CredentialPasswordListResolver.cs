/*
 * Resolves credentials from a list of entries stored on the credential. Entries are first filtered
 * by the current user's roles; administrators see all of them. One entry is then chosen through a
 * fixed order: the preset event, then a user-specific override value, then a dialog when there is
 * more than one entry, and otherwise the single entry. An empty list, a canceled dialog, a missing
 * id or an expired entry all throw UserCancelConnectionException, which passes out to the caller.
 * Other exceptions become a generic error message, a silent log entry and a false return.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Core;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class CredentialPasswordListResolver : CredentialResolver
    {
        /// <summary>
        /// A handler may supply a preset entry for a credential. The event is static, so one
        /// subscription affects every instance of this resolver.
        /// </summary>
        public delegate PasswordListItem OnGetPresetPasswordListItem(CredentialsConnection credentialConnection);

        public static event OnGetPresetPasswordListItem GetPresetPasswordListItem;

        public CredentialPasswordListResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            try
            {
                if (CredentialResolveMode == CredentialResolveMode.None)
                {
                    return false;
                }

                var credentialConnection = credConnection.Credentials;
                var userOptions = credConnection.Credentials.PasswordList ?? new PasswordListItem[0];

                if (SecurityManager.IsAdministrator)
                {
                    userOptions = credentialConnection.PasswordList;
                }
                else
                {
                    userOptions = credentialConnection.PasswordList
                        .Where(x =>
                        {
                            // An entry with no roles, or an empty role array, is visible to
                            // everyone; otherwise the user must hold one of its roles.
                            var visibility = x.Roles == null || x.Roles.Length == 0 || SecurityRoleManager.UserHasRole(x.Roles, SecurityManager.UserInfoIDValue, SecurityManager.CurrentLoggedUserName);
                            return visibility;
                        })
                        .ToArray();
                }

                if (userOptions == null || !userOptions.Any())
                {
                    LogManager.LogDebug("No passwords found");
                    Kernel.UIService.ShowErrorMessage(MsgResources.NoPasswordsWereFoundPleaseVerifyYourSettings);
                    throw new UserCancelConnectionException();
                }

                // Reached only when the list has entries, so an empty list still shows its error
                // in every mode except None. Any mode other than Prompt then stops without
                // choosing.
                if (CredentialResolveMode != CredentialResolveMode.Prompt)
                {
                    return false;
                }

                PasswordListItem entry;
                

                if (string.IsNullOrEmpty(credentialConnection.PasswordListItemId))
                {
                    entry = DoGetPresetPasswordListItem(credentialConnection);

                    var credOverride = ConnectionOverrideManager.GetConnectionOverride(owner, OverrideMode.Credential);

                    // The override's dynamic value is used as an entry id only when there is no
                    // preset entry, the owner has a credential override with a non-empty dynamic
                    // value, and user-specific settings are not disabled for the owner.
                    if (entry == null && ConnectionOverrideManager.HasCredentialsOverride(owner, OverrideMode.Credential) && credOverride != null && !string.IsNullOrEmpty(credOverride.CredentialDynamicValue) && owner.DisableUserSpecificSettings == false)
                    {
                        entry = userOptions.FirstOrDefault(x => x.Id == credOverride.CredentialDynamicValue);
                    }

                    // A single visible entry is taken without a dialog. For example, with 1 entry
                    // and no preset or override, userOptions[0] is used; with 3 entries, the
                    // dialog opens.
                    if (entry == null && userOptions.Length != 1)
                    {
                        var result = Kernel.UIService.ShowSelectPasswordListEntry(userOptions, owner ?? credConnection);

                        if (result.Canceled)
                        {
                            throw new UserCancelConnectionException();
                        }

                        entry = result.Result;
                    }
                    else if (entry == null)
                    {
                        entry = userOptions[0];
                    }
                }
                else
                {
                    // With a stored item id there is no prompt; an id that matches no visible
                    // entry leads to the cancel below.
                    entry = userOptions.FirstOrDefault(x => x.Id == credentialConnection.PasswordListItemId);
                }

                if (entry == null)
                {
                    throw new UserCancelConnectionException();
                }

                if (entry.Expire)
                {
                    // Expiry compares the local current time with the entry's expiration time.
                    if (DateTime.Now > entry.ExpirationDateTime)
                    {
                        Kernel.UIService.ShowWarningMessage(MsgResources.ThisEntryIsExpired);
                        throw new UserCancelConnectionException();
                    }
                }

                UserName = entry.User;
                Domain = entry.Domain;
                Password = entry.Password;
                Description = entry.Description;

                // The description falls back to the user name so it is never left empty when a
                // user is set.
                if (string.IsNullOrEmpty(entry.Description))
                {
                    Description = entry.User;
                }

                return true;
            }
            catch (Exception e)
            {
                // Cancellation is rethrown unchanged so it is not turned into the generic error
                // below.
                if (ErrorManager.IsException<UserCancelConnectionException>(e))
                {
                    throw;
                }

                ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                LogManager.LogSilentErrorWithoutErrorHandling(e);
                return false;
            }
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // Always reports a prompt, whatever the connection.
            return true;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicPath = GetCredentialDynamicValue(owner, destination);
            
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicPath))
            {
                return;
            }
            
            // The dynamic value becomes the stored item id, which makes Execute skip the selection
            // steps.
            credentialConnection.PasswordListItemId = dynamicPath;
        }

        protected static PasswordListItem DoGetPresetPasswordListItem(CredentialsConnection credentialconnection)
        {
            if (GetPresetPasswordListItem != null)
            {
                // With no subscriber this returns null. With several subscribers the multicast
                // invoke returns the value of the last handler.
                return GetPresetPasswordListItem(credentialconnection);
            }
            return null;
        }

        
    }
}
