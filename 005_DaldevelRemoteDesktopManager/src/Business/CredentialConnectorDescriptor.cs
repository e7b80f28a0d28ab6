/*
 * Renders a credential entry as HTML for export. ExportToHtml opens a section and writes the host.
 * When the type supports credentials, it then writes either the single resolved credential or one
 * section per password list item the current user may see. Finally it appends HTML from the
 * credential type's own descriptor and from ExportToHtmlCustom and closes the builder. Password
 * rows follow the security manager's reveal rules and the export parameters.
 */
using System;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
	using Daldevel.RemoteDesktopManager.Kernel;
	/// <summary>
	/// Credential Connector Descriptor also have credentials as a subitem
	/// </summary>
	public class CredentialConnectorDescriptor : ConnectionConnectorDescriptor
	{
		public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
		{
			// Null parameters give the empty string before any lookup is made.
			if (parameters == null)
			{
				return String.Empty;
			}

			StringBuilder viewSysInfo = new StringBuilder();

			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteItemContentStart(HtmlStyleName, viewSysInfo);

			Kernel.HtmlExportService.WriteRow("Host", UIResources.lblHost, ConnectionTypeService.GetHost(connection), viewSysInfo);

			if (Descriptor.SupportCredentials)
			{
				if (connection.Credentials.CredentialType != CredentialResolverConnectionType.PasswordList)
				{
					// Resolves the credential for the export mode; a null result writes no user,
					// domain or password rows.
					CredentialInfo credential = GetCredentialInfo(connection, parameters.Mode);
					if (credential != null)
					{
						Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("UserName", UIResources.lblUserName, credential.UserName, viewSysInfo);
						Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("Domain", UIResources.lblDomain, credential.Domain, viewSysInfo);
						// Password and mnemonic rows need both IncludeConnectionPassword and a
						// non-empty password; an empty stored password writes neither, even when
						// passwords are included.
						if (parameters.IncludeConnectionPassword && !String.IsNullOrEmpty(credential.Password))
						{
							bool copyAllowed = !Managers.SecurityManager.RevealPasswordDisabled && Managers.SecurityManager.AllowRevealPassword(connection, false);
							Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, credential.Password, parameters, viewSysInfo, copyAllowed);

							Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("MnemonicPassword", UIResources.lblMnemonicPassword, connection.Credentials.MnemonicPassword, viewSysInfo);
						}
					}
				}

				//In case of Password list, append every credentials
				if (connection.Credentials.CredentialType == CredentialResolverConnectionType.PasswordList && connection.Credentials.PasswordList != null)
				{
					// Drops the section start and host row written above, so a password list
					// export begins directly with the item sections.
					viewSysInfo.Clear();

					PasswordListItem[] items = null;

					if (connection.Credentials.PasswordList != null)
					{
						// Administrators see every item. Other users see items with null or empty
						// Roles, plus items for which UserHasRole matches the current user id and
						// name; an item limited to roles the user lacks is left out.
						if (Managers.SecurityManager.IsAdministrator)
						{
							items = connection.Credentials.PasswordList;
						}
						else
						{
							items = connection.Credentials.PasswordList.Where(x => x.Roles == null || x.Roles.Length == 0 || Managers.SecurityRoleManager.UserHasRole(x.Roles, Managers.SecurityManager.UserInfoIDValue, Managers.SecurityManager.CurrentLoggedUserName)).ToArray();
						}
					}

					if(items == null)
					{
						return string.Empty;
					}

					// Items are ordered by the connection's sort priority before rendering, so
					// output order follows that setting rather than storage order.
					items = PasswordListHelper.SortPasswordListItems(items.ToArray(), connection.Credentials.PasswordListSortPriority);

					foreach (PasswordListItem pwd in items)
					{
						// Each item gets its own section, opened here and closed after its rows.
						Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteItemContentStart(HtmlStyleName, viewSysInfo);

						Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("UserName", UIResources.lblUserName, pwd.User, viewSysInfo);
						Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("Domain", UIResources.lblDomain, pwd.Domain, viewSysInfo);

						bool copyAllowed = !Managers.SecurityManager.RevealPasswordDisabled && Managers.SecurityManager.AllowRevealPassword(connection, false);
						Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRowPassword("Password", UIResources.lblPassword, pwd.Password, parameters, viewSysInfo, copyAllowed);
						Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRowDescription("Description", UIResources.lblDescription, pwd.Description, viewSysInfo);

						// The expiration row is written only for items flagged to expire.
						if (pwd.Expire)
						{
							Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRowDate("Expiration", UIResources.lblExpiration, pwd.ExpirationDateTime, viewSysInfo, false);
						}
						
						Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteItemContentEnd(viewSysInfo);
					}
				}
			}

			// The credential type's descriptor may add its own HTML; a missing descriptor or an
			// empty result appends nothing.
			CredentialResolverConnectionTypeDescriptor descriptor = CredentialTypeManager.Find(connection);

			if (descriptor != null)
			{
				string custom = descriptor.ExportToHtml(connection, parameters);

				if (!String.IsNullOrEmpty(custom))
				{
					viewSysInfo.Append(custom);
				}
			}

			ExportToHtmlCustom(connection, parameters, viewSysInfo);

			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteItemContentEnd(viewSysInfo);

			return viewSysInfo.ToString();
		}
	}
}
