/*
 * Builds the information page for an RDMO data source as table markup in a StringBuilder.
 * AddDetails reads license data and per-user data through the parent connection's client, then
 * writes the page through DataSourceInformationManager in this order: header, BeginTable, rows,
 * EndTable. The rows cover identity, offline mode and the three settings behind it, permission
 * flags, usage bar charts and license details. GetProgressDisplayText builds the text beside each
 * usage bar, and GetSubscriptionDescription builds the subscription label.
 */
using System.Text;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Properties;
using System.Linq.Expressions;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class RDMOInformationSubDataSource : InformationSubDataSource
    {
        /// <summary>
        /// Builds the text for the chosen display type. NoUnit and Both start with a percentage,
        /// Kilo and Both add formatted sizes, and NoFormat and Unlimited give raw counts. For
        /// example, value 512, maxValue 2048 and NoUnit give 512 / 2048 * 100 = 25, shown as "25%
        /// used" because "0.##" drops trailing zeros.
        /// </summary>
        protected static string GetProgressDisplayText(int value, int maxValue, DataSourceInfoUnitDisplayType unitDisplayType)
        {
            string displayValue = string.Empty;

            if (unitDisplayType == DataSourceInfoUnitDisplayType.NoUnit || unitDisplayType == DataSourceInfoUnitDisplayType.Both)                
            {
                // A non-positive maximum shows 0 percent, because dividing the decimal by zero
                // would throw.
                if(maxValue <= 0)
                {
                    displayValue = $"{0:0.##}% used ";
                }
                else
                {
                    displayValue = $"{value / (decimal)maxValue * 100:0.##}% used";
                }

                if (unitDisplayType == DataSourceInfoUnitDisplayType.Both)
                {
                    // With Both, the size text is added after this and wrapped in parentheses, as
                    // in "25% used (… / …)".
                    displayValue += " (";
                }
            }

            if (unitDisplayType == DataSourceInfoUnitDisplayType.Kilo || unitDisplayType == DataSourceInfoUnitDisplayType.Both)
            {
                // Non-positive values print as "0" instead of going through the kilobyte
                // formatter, but the maximum is always formatted.
                displayValue += $"{ (value <= 0 ? "0" : StringUtils.FormatKiloByteToString(value))} / {StringUtils.FormatKiloByteToString(maxValue)}";
                if (unitDisplayType == DataSourceInfoUnitDisplayType.Both)
                {
                    displayValue += ")";
                }
            }

            // NoFormat and Unlimited match none of the earlier branches, so these assignments
            // start from the empty string.
            if(unitDisplayType == DataSourceInfoUnitDisplayType.NoFormat)
            {
                displayValue = $"{value} / {maxValue}";
            }

            if(unitDisplayType == DataSourceInfoUnitDisplayType.Unlimited)
            {
                displayValue = $"{value} / Unlimited";
            }

            return displayValue;
        }

        /// <summary>
        /// Writes nothing unless Parent is an RDMOConnectionDataSource, because both data fetches
        /// need its Client.
        /// </summary>
        protected override void AddDetails(StringBuilder sb, OfflineMode offlineMode, string offlineFilePath, string department)
        {
            var dataSource = Parent as RDMOConnectionDataSource;

            if (dataSource == null)
                return;

            // Each server call goes through HandleWebException. The ?.Data gives null when the
            // response itself is null.
            var licenseInfo = dataSource.HandleWebException(() => dataSource.Client.GetDataSourceInfo()?.Data);
            var userInfo = dataSource.HandleWebException(() => dataSource.Client.GetDataSourceDetailInfo()?.Data);

            DataSourceInformationManager.AddHeader(sb, UIResources.mnuMyDataSourceInfo, "HeaderTitle");

            DataSourceInformationManager.BeginTable(sb);

            DataSourceInformationManager.AddRow(sb, UIResources.lblName, licenseInfo.Name);
            DataSourceInformationManager.AddRow(sb, UIResources.gbDataSourceType, LocalizationManager.GetEnumText(ConnectionManager.DataSource.DataSourceType));
            DataSourceInformationManager.AddRow(sb, UIResources.lblDescription, licenseInfo.Description);

            DataSourceInformationManager.AddRow(sb, UIResources.lblOfflineMode, LocalizationManager.GetEnumText(offlineMode), 
                FormatManager.FormatFileSize(OfflineManager.OfflineFileSize(Parent)), offlineFilePath);

            // Non-breaking spaces indent the next rows under the offline-mode row, because the
            // output is markup where plain runs of spaces collapse.
            string indentationSpace = "&nbsp;&nbsp;&nbsp;&nbsp;";

            DataSourceInformationManager.AddRow(sb, indentationSpace + UIResources.lblGroupPolicySettings, indentationSpace + LocalizationManager.GetEnumText(PolicyManager.Policy.OfflineMode));
            DataSourceInformationManager.AddRow(sb, indentationSpace + UIResources.lblDataSourceSettings, indentationSpace + LocalizationManager.GetEnumText(Parent.Engine.DataSourceSettings.OfflineMode));
            DataSourceInformationManager.AddRow(sb, indentationSpace + UIResources.lblUserSettings, indentationSpace + LocalizationManager.GetEnumText(Managers.SecurityManager.CustomSecurity.OfflineMode));

            // When the effective mode is None or Online, the configuration row shows the session
            // caching type. Otherwise it shows the offline mode itself.
            if (Parent.OfflineMode == OfflineMode.None || Parent.OfflineMode == OfflineMode.Online)
            {
                DataSourceInformationManager.AddRow(sb, indentationSpace + UIResources.lblDataSourceConfig, indentationSpace + LocalizationManager.GetEnumText(Parent.SessionCachingType));
            }
            else
            {
                DataSourceInformationManager.AddRow(sb, indentationSpace + UIResources.lblDataSourceConfig, indentationSpace + LocalizationManager.GetEnumText(Parent.OfflineMode));
            }

            // This call sits between row groups here and after the permission and usage sections.
            DataSourceInformationManager.AddRow(sb, 3);

            DataSourceInformationManager.AddRow(sb, UIResources.lblIsEnabled, licenseInfo.IsEnabled);
            DataSourceInformationManager.AddRow(sb, UIResources.lblIsOwner, userInfo.IsOwner);
            DataSourceInformationManager.AddRow(sb, UIResources.lblIsAdministrator, userInfo.IsAdministrator);
            DataSourceInformationManager.AddRow(sb, UIResources.lblAllowSharing, licenseInfo.AllowSharing);
            DataSourceInformationManager.AddRow(sb, UIResources.lblAllowAttachments, licenseInfo.AllowAttachments);
            DataSourceInformationManager.AddRow(sb, UIResources.lblAllowConnectionsLogs, licenseInfo.AllowConnectionLogs);

            DataSourceInformationManager.AddRow(sb, 3);

            // The bar percentage and the display text are computed separately. For example, 3
            // connections of 10 give a 30.0 percent bar with the text "3 / 10".
            double percent = licenseInfo.ConnectionCount * 100.0 / licenseInfo.MaxConnectionCount;
            string DisplayValue = GetProgressDisplayText(licenseInfo.ConnectionCount, licenseInfo.MaxConnectionCount, DataSourceInfoUnitDisplayType.NoFormat);
            DataSourceInformationManager.AddRowBarChart(sb, UIResources.lblSessions, percent, DisplayValue);

            percent = licenseInfo.UserCount * 100.0 / licenseInfo.MaxUserCount;
            DisplayValue = GetProgressDisplayText(licenseInfo.UserCount, licenseInfo.MaxUserCount, DataSourceInfoUnitDisplayType.NoFormat);
            DataSourceInformationManager.AddRowBarChart(sb, UIResources.lblUsers, percent, DisplayValue);
            
            // Attachments use Both, so the text shows the percentage together with used and
            // maximum sizes in kilobyte formatting.
            percent = licenseInfo.AttachmentSize * 100.0 / licenseInfo.MaxAttachmentSize;
            DisplayValue = GetProgressDisplayText(licenseInfo.AttachmentSize, licenseInfo.MaxAttachmentSize, DataSourceInfoUnitDisplayType.Both);
            DataSourceInformationManager.AddRowBarChart(sb, UIResources.lblAttachmentsSize, percent, DisplayValue);

            DataSourceInformationManager.AddRow(sb, 3);

            DataSourceInformationManager.AddRow(sb, UIResources.lblSubscription, GetSubscriptionDescription(licenseInfo.SubscriptionType, licenseInfo.IsTrial));
            DataSourceInformationManager.AddRow(sb, UIResources.lblSerial, licenseInfo.License);
            // The expiration row is always written, with an empty value when there is no
            // expiration date.
            if (licenseInfo.LicenseExpiration != null)
                DataSourceInformationManager.AddRow(sb, UIResources.lblExpiration, licenseInfo.LicenseExpiration?.ToString(FormatManager.GetDateFormat()));
            else
                DataSourceInformationManager.AddRow(sb, UIResources.lblExpiration, string.Empty);

            DataSourceInformationManager.AddRow(sb, UIResources.lblDataSourceID, licenseInfo.ID.ToString());

            DataSourceInformationManager.EndTable(sb);
        }


        /// <summary>
        /// Basic, Pro and Enterprise get their label plus " (Trial)" text when isTrial is set. Any
        /// other value falls through to the free label, which never carries the trial suffix. For
        /// example, Pro with isTrial true gives the professional label followed by the trial label
        /// in parentheses.
        /// </summary>
        private static string GetSubscriptionDescription(RDMOSubscriptionType subscriptionType, bool isTrial)
        {
            string trialText = string.Empty; 

            if (isTrial)
            {
                trialText = $" ({UIResources.lblTrial})";
            }

            switch (subscriptionType)
            {
                case RDMOSubscriptionType.Basic: return UIResources.lblBasicSubscription + trialText;
                case RDMOSubscriptionType.Pro: return UIResources.lblProfessionalSubscription + trialText;
                case RDMOSubscriptionType.Enterprise: return UIResources.lblEnterpriseSubscription + trialText;
            }

            return UIResources.lblFreeSubscription;
        }
    }
}
