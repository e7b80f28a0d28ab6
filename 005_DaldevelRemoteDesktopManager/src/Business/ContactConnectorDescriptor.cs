/*
 * Renders a contact entry as HTML for export. ExportToHtml writes one row per contact field
 * through the kernel's HtmlExportService. The rows fall into three sections in a fixed order: the
 * identity block under HtmlStyleName, then General for the postal address, then Phone for telecom
 * details. Each section's rows are gathered in their own builder and then wrapped by
 * WriteItemContent into the shared exportContent builder, which is returned as one string. All
 * values come from connection.MetaInformation, and the password row's copy permission comes from
 * SecurityManager.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	using Daldevel.RemoteDesktopManager.Kernel;
	public class ContactConnectorDescriptor : ConnectionConnectorDescriptor
	{
		public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
		{
			// With no export parameters nothing is rendered and the empty string is returned
			// before connection is touched.
			if (parameters == null)
			{
				return string.Empty;
			}
			
			// Collects the identity rows; they only become the first section when WriteItemContent
			// is called below, after every identity row has been written.
			System.Text.StringBuilder viewSysInfo = new System.Text.StringBuilder();

			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("Company", Daldevel.RemoteDesktopManager.Properties.UIResources.lblCompany, connection.MetaInformation.Company, viewSysInfo);
			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("FirstName", Daldevel.RemoteDesktopManager.Properties.UIResources.lblFirstName, connection.MetaInformation.FirstName, viewSysInfo);
			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("LastName", Daldevel.RemoteDesktopManager.Properties.UIResources.lblLastName, connection.MetaInformation.LastName, viewSysInfo);
			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRowDate("Expiration", Daldevel.RemoteDesktopManager.Properties.UIResources.lblExpiration, connection.MetaInformation.Expiration, viewSysInfo);
			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("UserName", Daldevel.RemoteDesktopManager.Properties.UIResources.lblUserName, connection.MetaInformation.ContactUsername, viewSysInfo);
			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("Domain", Daldevel.RemoteDesktopManager.Properties.UIResources.lblDomain, connection.MetaInformation.ContactDomain, viewSysInfo);

			// Copy is allowed only when password reveal is not disabled globally and
			// SecurityManager allows reveal for this connection. The && skips AllowRevealPassword
			// when reveal is disabled, so RevealPasswordDisabled = true gives false whatever the
			// connection.
			bool copyAllowed = !Managers.SecurityManager.RevealPasswordDisabled && Managers.SecurityManager.AllowRevealPassword(connection, false);
			// Unlike the other rows, this one also receives the export parameters and the copy
			// flag computed above.
			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRowPassword("Password", Daldevel.RemoteDesktopManager.Properties.UIResources.lblPassword, connection.MetaInformation.ContactPassword, parameters, viewSysInfo, copyAllowed);
			
			// An Undefined gender writes no row at all; any other value is shown as its localized
			// enum text.
			if (connection.MetaInformation.Gender != Gender.Undefined)
			{
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("Gender", Daldevel.RemoteDesktopManager.Properties.UIResources.lblGender, Kernel.LocalizationService.GetEnumText(connection.MetaInformation.Gender), viewSysInfo);
			}

			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("JobTitle", Daldevel.RemoteDesktopManager.Properties.UIResources.lblJobTitle, connection.MetaInformation.Title, viewSysInfo);

			System.Text.StringBuilder exportContent = new System.Text.StringBuilder();
			// Wraps the identity rows under the descriptor's HtmlStyleName into exportContent,
			// which then also receives the General and Phone sections after it.
			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteItemContent(viewSysInfo, HtmlStyleName, exportContent);

			//General
			System.Text.StringBuilder generalContent = new System.Text.StringBuilder();
			{
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("Address", Daldevel.RemoteDesktopManager.Properties.UIResources.lblAddress, connection.MetaInformation.Address, generalContent);
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("City", Daldevel.RemoteDesktopManager.Properties.UIResources.lblCity, connection.MetaInformation.City, generalContent);
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("State", Daldevel.RemoteDesktopManager.Properties.UIResources.lblState, connection.MetaInformation.State, generalContent);
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("ZipCode", Daldevel.RemoteDesktopManager.Properties.UIResources.lblZipCode, connection.MetaInformation.ZipCode, generalContent);
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("Country", Daldevel.RemoteDesktopManager.Properties.UIResources.lblCountry, connection.MetaInformation.Country, generalContent);
				// Appends the address rows as the General section, placed after the identity
				// section because of call order.
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteItemContent(generalContent, "General", exportContent);
			}

			//Telecom
			System.Text.StringBuilder phoneContent = new System.Text.StringBuilder();
			{
				// Email and website go through WriteRowHref and phone numbers through
				// WriteRowPhone, while fax uses plain WriteRow and Skype has its own writer.
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRowHref("Email", Daldevel.RemoteDesktopManager.Properties.UIResources.lblEmail, connection.MetaInformation.Email, phoneContent, "");
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRowPhone("Phone", Daldevel.RemoteDesktopManager.Properties.UIResources.lblPhone, connection.MetaInformation.Phone, phoneContent);
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRowPhone("WorkPhone", Daldevel.RemoteDesktopManager.Properties.UIResources.lblWorkPhone, connection.MetaInformation.WorkPhone, phoneContent);
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRowPhone("CelPhone", Daldevel.RemoteDesktopManager.Properties.UIResources.lblCell, connection.MetaInformation.Cell, phoneContent);
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("Fax", Daldevel.RemoteDesktopManager.Properties.UIResources.lblFax, connection.MetaInformation.Fax, phoneContent);
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRowSkype("Skype", Daldevel.RemoteDesktopManager.Properties.UIResources.lblSkype, connection.MetaInformation.Skype, phoneContent);
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRowHref("WebSite", Daldevel.RemoteDesktopManager.Properties.UIResources.lblWebsite, connection.MetaInformation.Website, phoneContent, "");
				// This is the last section, so its rows end up after General in the returned HTML.
				Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteItemContent(phoneContent, "Phone", exportContent);
			}

			return exportContent.ToString();
		}
	}
}
