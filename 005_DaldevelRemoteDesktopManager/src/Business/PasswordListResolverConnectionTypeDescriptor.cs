/*
 * Describes the password list credential type, whose entries hold an array of items with user,
 * domain, password and description. BrowseDynamicValue sorts that array by the entry's sort
 * priority, shows a picker and returns the picked item's Id and user. The CSV methods export the
 * same array: four column names, one row per item, and values in matching order, with the password
 * blanked unless allowed.
 */
using Core;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class PasswordListResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PasswordListResolverConnectionTypeDescriptor() : base(
            BusinessResources.CredentialResolverConnectionType_PasswordList,
            CredentialResolverConnectionType.PasswordList, SvgNames.PasswordList)
        {
            this.IsExcludedFromFree = false;
            this.IsGeneral = true;
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection,
            Connection credentials,
            string credentialDynamicValue,
            string credentialDynamicDescription)
        {
            // The connection being opened is handed to the picker when present; otherwise the
            // credential entry itself is.
            Core.ISelectPasswordListEntryResult show = Kernel.UIService.ShowSelectPasswordListEntry(
                PasswordListHelper.SortPasswordListItems(credentials.Credentials.PasswordList,
                    credentials.Credentials.PasswordListSortPriority), connection ?? credentials);

            if (show.Canceled)
            {
                return new(false);
            }
            
            var fqdn = show.Result.User;
            // An item with no user is described by the linked-credential label instead.
            if (string.IsNullOrEmpty(fqdn))
            {
                fqdn = UIResources.lblLinkedCredential;
            }

            // The item's Id is turned into a string to serve as the dynamic value.
            return new(true, show.Result.Id.ToString(), fqdn);
            
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPasswordListResolver(credentialsConnection);
        }

        public override string[] GetCsvColumns(Connection connection)
        {
            // Column order must match the value order built in GetCsvValues.
            var list = new List<string>(new[]
            {
                "Username",
                "Domain",
                "Password",
                "Description",
            });

            return list.ToArray();
        }

        public override int GetCsvRowCount(Connection connection)
        {
            // A null list counts as zero rows.
            if (connection.Credentials.PasswordList == null)
            {
                return 0;
            }

            return connection.Credentials.PasswordList.Length;
        }

        public override string[] GetCsvValues(Connection connection, bool allowPassword, int rowIndex)
        {
            var list = new List<string>();

            // A null list or an index past the end gives an empty array rather than an exception;
            // rowIndex must not be negative.
            if (connection.Credentials.PasswordList != null && rowIndex < connection.Credentials.PasswordList.Length)
            {
                var item = connection.Credentials.PasswordList[rowIndex];

                // Without allowPassword the password cell is an empty string, so the row still has
                // four cells.
                var password = allowPassword ? item.Password : string.Empty;

                list.AddRange(new[]
                {
                    item.User,
                    item.Domain,
                    password,
                    item.Description,
                });
            }

            return list.ToArray();
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // Browsing needs a list with at least one item.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.PasswordList &&
                   connection.Credentials.PasswordList != null &&
                   connection.Credentials.PasswordList.Length > 0;
        }
    }
}
