using Daldevel.RemoteDesktopManager.Business;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager
{
    public class MultiVaultSearchDescriptor
    {

        public SearchItemType SearchItemType { get; set; }

        public MultiVaultSearchDescriptor() { }

    }

    public class SearchDescriptor
    {
        public SearchItemType SearchItemType { get; set; }

        /// <summary>
        /// The base version excludes every connection, so subclasses override it to match entries.
        /// </summary>
        public virtual bool IsIncluded(SearchItemData data, Connection connection)
        {
            return false;
        }
    }

    /// <summary>
    /// Class for the Advanced Search parameters.
    /// </summary>
    [Serializable]
    public class SearchItemData : ISearchData
    {
        /// <summary>
        /// This is filled on the first IsIncluded call for the SearchItemType set at that moment
        /// and is reused afterwards. XmlSerializer ignores private fields.
        /// </summary>
        private SearchDescriptor descriptor = null;

        /// <summary>
        /// These values must match the DefaultValue attributes. XmlSerializer neither writes nor
        /// reads back a member equal to its default, so the constructor alone supplies it after
        /// loading.
        /// </summary>
        public SearchItemData()
        {
            this.CustomField = CustomFields.CustomField1;
            this.CustomFieldTitle = string.Empty;
            this.DateFilter = DateFilter.None;
            this.CaseSensitive = false;
            this.FreeSearch = false;
            this.ExpressionOption = SearchItemText.Contains;
            this.ExpressionLogicalOperator = SearchItemLogicalOperator.AND;
            this.SearchItemType = RemoteDesktopManager.SearchItemType.Name;
            this.Value = string.Empty;
        }

        /// <summary>
        /// Gets or sets the begin date.
        /// </summary>
        /// <value>The begin date.</value>
        [DefaultValue(null)]
        public DateTime? BeginDate { get; set; }

        [DefaultValue(false)]
        public bool BoolValue { get; set; }

        [DefaultValue(false)]
        public bool CaseSensitive { get; set; }

        /// <summary>
        /// Gets or sets the custom field.
        /// </summary>
        /// <value>The custom field.</value>
        [DefaultValue(CustomFields.CustomField1)]
        public CustomFields CustomField { get; set; }

        /// <summary>
        /// Gets or sets the custom field title.
        /// </summary>
        /// <value>The custom field title.</value>
        [DefaultValue("")]
        public string CustomFieldTitle { get; set; }

        /// <summary>
        /// Gets or sets the date filter.
        /// </summary>
        /// <value>The date filter.</value>
        [DefaultValue(DateFilter.None)]
        public DateFilter DateFilter { get; set; }

        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>The end date.</value>
        [DefaultValue(null)]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Gets or sets the expression logical operator.
        /// </summary>
        /// <value>The expression logical operator.</value>
        [DefaultValue(SearchItemLogicalOperator.AND)]
        public SearchItemLogicalOperator ExpressionLogicalOperator { get; set; }

        /// <summary>
        /// Gets or sets the expression option.
        /// </summary>
        /// <value>The expression option.</value>
        [DefaultValue(SearchItemText.Contains)]
        public SearchItemText ExpressionOption { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [free search].
        /// </summary>
        /// <value><c>true</c> if [free search]; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        public bool FreeSearch { get; set; }

        /// <summary>
        /// Gets or sets the type of the search item.
        /// </summary>
        /// <value>The type of the search item.</value>
        [DefaultValue(Daldevel.RemoteDesktopManager.SearchItemType.Name)]
        public SearchItemType SearchItemType { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [DefaultValue("")]
        public string Value { get; set; }

        /// <summary>
        /// Returns false when no descriptor exists for SearchItemType.
        /// </summary>
        public bool IsIncluded(Connection connection)
        {
            // If the lookup returns null, nothing is cached and the lookup runs again on the next
            // call.
            if (this.descriptor == null)
                this.descriptor = AdvancedSearchService.GetDescriptor(this.SearchItemType);

            if (this.descriptor == null)
                return false;

            return this.descriptor.IsIncluded(this, connection);
        }

        /// <summary>
        /// XmlSerializer calls ShouldSerialize&lt;Property&gt; to decide whether to write the
        /// element, so a null BeginDate is left out of the XML.
        /// </summary>
        public bool ShouldSerializeBeginDate()
        {
            return this.BeginDate.HasValue;
        }

        /// <summary>
        /// A null EndDate is left out of the XML in the same way.
        /// </summary>
        public bool ShouldSerializeEndDate()
        {
            return this.EndDate.HasValue;
        }
    }

    /// <summary>
    /// Advanced search parameter serialisation class.
    /// </summary>
    [Serializable]
    [Obfuscation(ApplyToMembers = true)]
    public class SearchItemParameters
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchItemParameters" /> class.
        /// </summary>
        public SearchItemParameters()
        {
            // Data starts as an empty array rather than null, so a new or freshly loaded set with
            // no criteria can be enumerated without a null check.
            this.Data = new SearchItemData[] { };
            this.Description = string.Empty;
            this.Name = string.Empty;
        }

        /// <summary>
        /// Gets or sets the list of the expression.
        /// </summary>
        /// <value>The list of the expression.</value>
        public SearchItemData[] Data { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [DefaultValue("")]
        public string Description { get; set; }

        [DefaultValue(ConnectionExportType.Multiple)]
        public ConnectionExportType ExportType { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [DefaultValue("")]
        public string Name { get; set; }

        [DefaultValue(SearchItemSubConnectionMode.IncludeAll)]
        public SearchItemSubConnectionMode SubConnectionMode { get; set; }
    }
}
