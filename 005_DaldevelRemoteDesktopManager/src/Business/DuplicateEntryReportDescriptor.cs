/*
 * Holds the settings of the duplicate-entry report, and the descriptor that registers that report.
 * The descriptor's data step collects every non-group connection, subconnections included, and
 * sorts it by expanded name, then by main group. IsEmpty tells whether every setting still has its
 * default value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public sealed class DuplicateEntryReportConfiguration
    {
        public DuplicateEntryReportConfiguration()
        {
            // Assigns Host explicitly, because the DefaultValue attribute only records the default
            // and never sets the property.
            this.ComparisonType = DuplicateEntryReportComparisonType.Host;
        }

        [DefaultValue(false)]
        public bool CaseSensitive { get; set; }

        [DefaultValue(DuplicateEntryReportComparisonType.Host)]
        public DuplicateEntryReportComparisonType ComparisonType { get; set; }

        [DefaultValue(false)]
        public bool IncludeCredentials { get; set; }
        
        [DefaultValue(false)]
        public bool IncludeEmptyHost { get; set; }
        
        /// <summary>
        /// True only when every setting matches its default. For example, the defaults (false,
        /// false, false, Host) give true, and turning on CaseSensitive alone gives false.
        /// </summary>
        public bool IsEmpty => !this.CaseSensitive && !this.IncludeCredentials && !this.IncludeEmptyHost && this.ComparisonType == DuplicateEntryReportComparisonType.Host;
    }

    public class DuplicateEntryReportDescriptor : ReportDescriptor
    {
        public DuplicateEntryReportDescriptor()
        {
            this.ReportID = new Guid("D60DF2E0-51B7-4A5A-B7DC-76743A53FF3A");
            this.ReportType = ReportType.DuplicateEntry;
            this.Name = BusinessResources.ReportType_DuplicateEntry;
            this.SvgName = SvgNames.Duplicate;
            this.Category = ReportCategory.Data;
        }

        public DuplicateEntryReportComparisonType ComparisonType { get; set; }
        
        protected override ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            return null;
        }

        protected override object GetData(ReportParameterInfo parameter)
        {
            // Sorts by name before folder, so entries with the same expanded name sit next to each
            // other.
            return EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections.Where(connection => ConnectionDefinitionManager.IsGroupType(connection) == false).OrderBy(connection => connection.NameExpanded).ThenBy(connection => connection.GroupMain).ToList();
        }
    }
}
