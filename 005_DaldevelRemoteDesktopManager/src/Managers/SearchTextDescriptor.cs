using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// An advanced search criterion on a text of the entry: the subclass says which text, the
    /// criterion's value and expression option say how it must match.
    /// </summary>
    public abstract class SearchTextDescriptor : SearchDescriptor
    {
        public override bool IsIncluded(SearchItemData data, Connection connection)
        {
            var text = GetText(connection) ?? string.Empty;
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

        protected abstract string GetText(Connection connection);
    }
}
