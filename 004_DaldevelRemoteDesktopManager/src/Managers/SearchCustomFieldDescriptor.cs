using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Matches the value of the custom field the criterion names (1 to 5), as a text criterion
    /// does.
    /// </summary>
    public class SearchCustomFieldDescriptor : SearchDescriptor
    {
        public SearchCustomFieldDescriptor()
        {
            this.SearchItemType = SearchItemType.CustomField;
        }

        public override bool IsIncluded(SearchItemData data, Connection connection)
        {
            var text = GetValue(data.CustomField, connection.MetaInformation) ?? string.Empty;
            var value = data.Value ?? string.Empty;
            var comparison = data.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

            switch (data.ExpressionOption)
            {
                case SearchItemText.Equal:
                    return string.Equals(text, value, comparison);
                case SearchItemText.StartsWith:
                    return text.StartsWith(value, comparison);
                case SearchItemText.EndsWith:
                    return text.EndsWith(value, comparison);
                default:
                    return text.IndexOf(value, comparison) >= 0;
            }
        }

        private static string GetValue(CustomFields customField, ConnectionMetaInformation metaInformation)
        {
            switch (customField)
            {
                case CustomFields.CustomField2:
                    return metaInformation.CustomField2Value;
                case CustomFields.CustomField3:
                    return metaInformation.CustomField3Value;
                case CustomFields.CustomField4:
                    return metaInformation.CustomField4Value;
                case CustomFields.CustomField5:
                    return metaInformation.CustomField5Value;
                default:
                    return metaInformation.CustomField1Value;
            }
        }
    }
}
