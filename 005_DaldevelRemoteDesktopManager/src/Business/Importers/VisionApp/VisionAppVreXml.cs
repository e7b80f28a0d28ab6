using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class SettingsData
    {

        private decimal versionField;

        private int schemeVersionField;

        private bool encryptedField;

        private string dataField;

        public decimal Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        public int SchemeVersion
        {
            get
            {
                return this.schemeVersionField;
            }
            set
            {
                this.schemeVersionField = value;
            }
        }

        public bool Encrypted
        {
            get
            {
                return this.encryptedField;
            }
            set
            {
                this.encryptedField = value;
            }
        }

        public string Data
        {
            get
            {
                return this.dataField;
            }
            set
            {
                this.dataField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class XmlDataStruct
    {

        private XmlDataStructBaseItem[] baseItemsField;

        private XmlDataStructPropertiesItemData[] propertiesField;

        private XmlDataStructPropertiesItemUsage[] propertiesUsageField;

        private object rolesField;

        private object logsField;

        private object securityGroupsField;

        private object consoleUsersField;

        private object securityGroupAssignmentsField;

        private object assignedGroupsField;

        [System.Xml.Serialization.XmlArrayItemAttribute("BaseItem", IsNullable = false)]
        public XmlDataStructBaseItem[] BaseItems
        {
            get
            {
                return this.baseItemsField;
            }
            set
            {
                this.baseItemsField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("PropertiesItemData", IsNullable = false)]
        public XmlDataStructPropertiesItemData[] Properties
        {
            get
            {
                return this.propertiesField;
            }
            set
            {
                this.propertiesField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("PropertiesItemUsage", IsNullable = false)]
        public XmlDataStructPropertiesItemUsage[] PropertiesUsage
        {
            get
            {
                return this.propertiesUsageField;
            }
            set
            {
                this.propertiesUsageField = value;
            }
        }

        public object Roles
        {
            get
            {
                return this.rolesField;
            }
            set
            {
                this.rolesField = value;
            }
        }

        public object Logs
        {
            get
            {
                return this.logsField;
            }
            set
            {
                this.logsField = value;
            }
        }

        public object SecurityGroups
        {
            get
            {
                return this.securityGroupsField;
            }
            set
            {
                this.securityGroupsField = value;
            }
        }

        public object ConsoleUsers
        {
            get
            {
                return this.consoleUsersField;
            }
            set
            {
                this.consoleUsersField = value;
            }
        }

        public object SecurityGroupAssignments
        {
            get
            {
                return this.securityGroupAssignmentsField;
            }
            set
            {
                this.securityGroupAssignmentsField = value;
            }
        }

        public object AssignedGroups
        {
            get
            {
                return this.assignedGroupsField;
            }
            set
            {
                this.assignedGroupsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class XmlDataStructBaseItem
    {

        private string itemIdField;

        private string parentItemIdField;

        private string userIdField;

        private string nodeTypeIdField;

        private string imageIdField;

        private string textField;

        private string descriptionField;

        private bool sortField;

        private bool parentSortField;

        private int sequenceField;

        private bool privateField;

        private object externalIdField;

        public string ItemId
        {
            get
            {
                return this.itemIdField;
            }
            set
            {
                this.itemIdField = value;
            }
        }

        public string ParentItemId
        {
            get
            {
                return this.parentItemIdField;
            }
            set
            {
                this.parentItemIdField = value;
            }
        }

        public string UserId
        {
            get
            {
                return this.userIdField;
            }
            set
            {
                this.userIdField = value;
            }
        }

        public string NodeTypeId
        {
            get
            {
                return this.nodeTypeIdField;
            }
            set
            {
                this.nodeTypeIdField = value;
            }
        }

        public string ImageId
        {
            get
            {
                return this.imageIdField;
            }
            set
            {
                this.imageIdField = value;
            }
        }

        public string Text
        {
            get
            {
                return this.textField;
            }
            set
            {
                this.textField = value;
            }
        }

        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        public bool Sort
        {
            get
            {
                return this.sortField;
            }
            set
            {
                this.sortField = value;
            }
        }

        public bool ParentSort
        {
            get
            {
                return this.parentSortField;
            }
            set
            {
                this.parentSortField = value;
            }
        }

        public int Sequence
        {
            get
            {
                return this.sequenceField;
            }
            set
            {
                this.sequenceField = value;
            }
        }

        public bool Private
        {
            get
            {
                return this.privateField;
            }
            set
            {
                this.privateField = value;
            }
        }

        public object ExternalId
        {
            get
            {
                return this.externalIdField;
            }
            set
            {
                this.externalIdField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class XmlDataStructPropertiesItemData
    {

        private string itemIdField;

        private string propertiesIdField;

        private string userIdField;

        private string xmlDataField;

        public string ItemId
        {
            get
            {
                return this.itemIdField;
            }
            set
            {
                this.itemIdField = value;
            }
        }

        public string PropertiesId
        {
            get
            {
                return this.propertiesIdField;
            }
            set
            {
                this.propertiesIdField = value;
            }
        }

        public string UserId
        {
            get
            {
                return this.userIdField;
            }
            set
            {
                this.userIdField = value;
            }
        }

        public string XmlData
        {
            get
            {
                return this.xmlDataField;
            }
            set
            {
                this.xmlDataField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class XmlDataStructPropertiesItemUsage
    {

        private string itemIdField;

        private string userIdField;

        private string propertiesIdField;

        private string usageTypeField;

        public string ItemId
        {
            get
            {
                return this.itemIdField;
            }
            set
            {
                this.itemIdField = value;
            }
        }

        public string UserId
        {
            get
            {
                return this.userIdField;
            }
            set
            {
                this.userIdField = value;
            }
        }

        public string PropertiesId
        {
            get
            {
                return this.propertiesIdField;
            }
            set
            {
                this.propertiesIdField = value;
            }
        }

        public string UsageType
        {
            get
            {
                return this.usageTypeField;
            }
            set
            {
                this.usageTypeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class ConnectionProperties
    {

        private string destinationField;

        private string protocolField;

        private string ipAddressField;

        private string macAddressField;

        private string urlField;

        private string preStartAppIdField;

        private string postStartAppIdField;

        public string Destination
        {
            get
            {
                return this.destinationField;
            }
            set
            {
                this.destinationField = value;
            }
        }

        public string Protocol
        {
            get
            {
                return this.protocolField;
            }
            set
            {
                this.protocolField = value;
            }
        }

        public string IpAddress
        {
            get
            {
                return this.ipAddressField;
            }
            set
            {
                this.ipAddressField = value;
            }
        }

        public string MacAddress
        {
            get
            {
                return this.macAddressField;
            }
            set
            {
                this.macAddressField = value;
            }
        }

        public string Url
        {
            get
            {
                return this.urlField;
            }
            set
            {
                this.urlField = value;
            }
        }

        public string PreStartAppId
        {
            get
            {
                return this.preStartAppIdField;
            }
            set
            {
                this.preStartAppIdField = value;
            }
        }

        public string PostStartAppId
        {
            get
            {
                return this.postStartAppIdField;
            }
            set
            {
                this.postStartAppIdField = value;
            }
        }
    }
}
