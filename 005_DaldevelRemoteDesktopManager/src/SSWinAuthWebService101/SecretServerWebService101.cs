namespace Daldevel.RemoteDesktopManager.SSWinAuthWebService101 {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class Dependency {
        
        private int secretIdField;
        
        private int secretDependencyTypeIdField;
        
        private string machineNameField;
        
        private string serviceNameField;
        
        private int privilegedAccountSecretIdField;
        
        private bool activeField;
        
        private bool restartOnPasswordChangeField;
        
        private int waitBeforeSecondsField;
        
        private AdditionalDependencyInfoJson additionalInfoField;
        
        private string descriptionField;
        
        private int scriptIdField;
        
        private int secretDependencyIdField;
        
        private System.Nullable<int> sSHKeySecretIdField;
        
        private System.Nullable<int> secretDependencyTemplateIdField;
        
        private System.Nullable<int> secretDependencyGroupIdField;
        
        public int SecretId {
            get {
                return this.secretIdField;
            }
            set {
                this.secretIdField = value;
            }
        }
        
        public int SecretDependencyTypeId {
            get {
                return this.secretDependencyTypeIdField;
            }
            set {
                this.secretDependencyTypeIdField = value;
            }
        }
        
        public string MachineName {
            get {
                return this.machineNameField;
            }
            set {
                this.machineNameField = value;
            }
        }
        
        public string ServiceName {
            get {
                return this.serviceNameField;
            }
            set {
                this.serviceNameField = value;
            }
        }
        
        public int PrivilegedAccountSecretId {
            get {
                return this.privilegedAccountSecretIdField;
            }
            set {
                this.privilegedAccountSecretIdField = value;
            }
        }
        
        public bool Active {
            get {
                return this.activeField;
            }
            set {
                this.activeField = value;
            }
        }
        
        public bool RestartOnPasswordChange {
            get {
                return this.restartOnPasswordChangeField;
            }
            set {
                this.restartOnPasswordChangeField = value;
            }
        }
        
        public int WaitBeforeSeconds {
            get {
                return this.waitBeforeSecondsField;
            }
            set {
                this.waitBeforeSecondsField = value;
            }
        }
        
        public AdditionalDependencyInfoJson AdditionalInfo {
            get {
                return this.additionalInfoField;
            }
            set {
                this.additionalInfoField = value;
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        public int ScriptId {
            get {
                return this.scriptIdField;
            }
            set {
                this.scriptIdField = value;
            }
        }
        
        public int SecretDependencyId {
            get {
                return this.secretDependencyIdField;
            }
            set {
                this.secretDependencyIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> SSHKeySecretId {
            get {
                return this.sSHKeySecretIdField;
            }
            set {
                this.sSHKeySecretIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> SecretDependencyTemplateId {
            get {
                return this.secretDependencyTemplateIdField;
            }
            set {
                this.secretDependencyTemplateIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> SecretDependencyGroupId {
            get {
                return this.secretDependencyGroupIdField;
            }
            set {
                this.secretDependencyGroupIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class GetDependenciesResult {
        
        private Dependency[] dependenciesField;
        
        private string[] errorsField;
        
        private bool successField;
        
        public Dependency[] Dependencies {
            get {
                return this.dependenciesField;
            }
            set {
                this.dependenciesField = value;
            }
        }
        
        public string[] Errors {
            get {
                return this.errorsField;
            }
            set {
                this.errorsField = value;
            }
        }
        
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class SearchFolderResult {
        
        private string[] errorsField;
        
        private Folder[] foldersField;
        
        public string[] Errors {
            get {
                return this.errorsField;
            }
            set {
                this.errorsField = value;
            }
        }
        
        public Folder[] Folders {
            get {
                return this.foldersField;
            }
            set {
                this.foldersField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FolderExtended))]
	public partial class Folder {
        
        private int idField;
        
        private string nameField;
        
        private int typeIdField;
        
        private int parentFolderIdField;
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public int TypeId {
            get {
                return this.typeIdField;
            }
            set {
                this.typeIdField = value;
            }
        }
        
        public int ParentFolderId {
            get {
                return this.parentFolderIdField;
            }
            set {
                this.parentFolderIdField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class FolderExtended : Folder {
        
        private FolderPermissions permissionSettingsField;
        
        private FolderSettings settingsField;
        
        public FolderPermissions PermissionSettings {
            get {
                return this.permissionSettingsField;
            }
            set {
                this.permissionSettingsField = value;
            }
        }
        
        public FolderSettings Settings {
            get {
                return this.settingsField;
            }
            set {
                this.settingsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class FolderPermissions {
        
        private System.Nullable<bool> isChangeToPermissionsField;
        
        private System.Nullable<bool> inheritPermissionsEnabledField;
        
        private FolderPermission[] permissionsField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> IsChangeToPermissions {
            get {
                return this.isChangeToPermissionsField;
            }
            set {
                this.isChangeToPermissionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> InheritPermissionsEnabled {
            get {
                return this.inheritPermissionsEnabledField;
            }
            set {
                this.inheritPermissionsEnabledField = value;
            }
        }
        
        public FolderPermission[] Permissions {
            get {
                return this.permissionsField;
            }
            set {
                this.permissionsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class FolderPermission {
        
        private GroupOrUserRecord userOrGroupField;
        
        private string folderAccessRoleNameField;
        
        private System.Nullable<int> folderAccessRoleIdField;
        
        private string secretAccessRoleNameField;
        
        private System.Nullable<int> secretAccessRoleIdField;
        
        public GroupOrUserRecord UserOrGroup {
            get {
                return this.userOrGroupField;
            }
            set {
                this.userOrGroupField = value;
            }
        }
        
        public string FolderAccessRoleName {
            get {
                return this.folderAccessRoleNameField;
            }
            set {
                this.folderAccessRoleNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> FolderAccessRoleId {
            get {
                return this.folderAccessRoleIdField;
            }
            set {
                this.folderAccessRoleIdField = value;
            }
        }
        
        public string SecretAccessRoleName {
            get {
                return this.secretAccessRoleNameField;
            }
            set {
                this.secretAccessRoleNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> SecretAccessRoleId {
            get {
                return this.secretAccessRoleIdField;
            }
            set {
                this.secretAccessRoleIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class GroupOrUserRecord {
        
        private string nameField;
        
        private string domainNameField;
        
        private bool isUserField;
        
        private System.Nullable<int> groupIdField;
        
        private System.Nullable<int> userIdField;
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string DomainName {
            get {
                return this.domainNameField;
            }
            set {
                this.domainNameField = value;
            }
        }
        
        public bool IsUser {
            get {
                return this.isUserField;
            }
            set {
                this.isUserField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> GroupId {
            get {
                return this.groupIdField;
            }
            set {
                this.groupIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> UserId {
            get {
                return this.userIdField;
            }
            set {
                this.userIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class FolderSettings {
        
        private System.Nullable<bool> isChangeToSettingsField;
        
        private System.Nullable<bool> inheritSecretPolicyField;
        
        private System.Nullable<int> secretPolicyIdField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> IsChangeToSettings {
            get {
                return this.isChangeToSettingsField;
            }
            set {
                this.isChangeToSettingsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> InheritSecretPolicy {
            get {
                return this.inheritSecretPolicyField;
            }
            set {
                this.inheritSecretPolicyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> SecretPolicyId {
            get {
                return this.secretPolicyIdField;
            }
            set {
                this.secretPolicyIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class GetFoldersResult {
        
        private Folder[] foldersField;
        
        private string[] errorsField;
        
        private bool successField;
        
        public Folder[] Folders {
            get {
                return this.foldersField;
            }
            set {
                this.foldersField = value;
            }
        }
        
        public string[] Errors {
            get {
                return this.errorsField;
            }
            set {
                this.errorsField = value;
            }
        }
        
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class GetFolderResult {
        
        private Folder folderField;
        
        private string[] errorsField;
        
        private bool successField;
        
        public Folder Folder {
            get {
                return this.folderField;
            }
            set {
                this.folderField = value;
            }
        }
        
        public string[] Errors {
            get {
                return this.errorsField;
            }
            set {
                this.errorsField = value;
            }
        }
        
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class AuditSecret {
        
        private int auditSecretIdField;
        
        private int secretIdField;
        
        private System.DateTime dateRecordedField;
        
        private string actionField;
        
        private string notesField;
        
        private int userIdField;
        
        private string secretNameField;
        
        private string ipAddressField;
        
        private int referenceIdField;
        
        private string byUserDisplayNameField;
        
        private string ticketNumberField;
        
        public int AuditSecretId {
            get {
                return this.auditSecretIdField;
            }
            set {
                this.auditSecretIdField = value;
            }
        }
        
        public int SecretId {
            get {
                return this.secretIdField;
            }
            set {
                this.secretIdField = value;
            }
        }
        
        public System.DateTime DateRecorded {
            get {
                return this.dateRecordedField;
            }
            set {
                this.dateRecordedField = value;
            }
        }
        
        public string Action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
        
        public string Notes {
            get {
                return this.notesField;
            }
            set {
                this.notesField = value;
            }
        }
        
        public int UserId {
            get {
                return this.userIdField;
            }
            set {
                this.userIdField = value;
            }
        }
        
        public string SecretName {
            get {
                return this.secretNameField;
            }
            set {
                this.secretNameField = value;
            }
        }
        
        public string IpAddress {
            get {
                return this.ipAddressField;
            }
            set {
                this.ipAddressField = value;
            }
        }
        
        public int ReferenceId {
            get {
                return this.referenceIdField;
            }
            set {
                this.referenceIdField = value;
            }
        }
        
        public string ByUserDisplayName {
            get {
                return this.byUserDisplayNameField;
            }
            set {
                this.byUserDisplayNameField = value;
            }
        }
        
        public string TicketNumber {
            get {
                return this.ticketNumberField;
            }
            set {
                this.ticketNumberField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class GetSecretAuditResult {
        
        private string[] errorsField;
        
        private AuditSecret[] secretAuditsField;
        
        public string[] Errors {
            get {
                return this.errorsField;
            }
            set {
                this.errorsField = value;
            }
        }
        
        public AuditSecret[] SecretAudits {
            get {
                return this.secretAuditsField;
            }
            set {
                this.secretAuditsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class GetCheckOutStatusResult {
        
        private string[] errorsField;
        
        private Secret secretField;
        
        private int checkOutMinutesRemainingField;
        
        private bool isCheckedOutField;
        
        private string checkOutUserDisplayNameField;
        
        private int checkOutUserIdField;
        
        public string[] Errors {
            get {
                return this.errorsField;
            }
            set {
                this.errorsField = value;
            }
        }
        
        public Secret Secret {
            get {
                return this.secretField;
            }
            set {
                this.secretField = value;
            }
        }
        
        public int CheckOutMinutesRemaining {
            get {
                return this.checkOutMinutesRemainingField;
            }
            set {
                this.checkOutMinutesRemainingField = value;
            }
        }
        
        public bool IsCheckedOut {
            get {
                return this.isCheckedOutField;
            }
            set {
                this.isCheckedOutField = value;
            }
        }
        
        public string CheckOutUserDisplayName {
            get {
                return this.checkOutUserDisplayNameField;
            }
            set {
                this.checkOutUserDisplayNameField = value;
            }
        }
        
        public int CheckOutUserId {
            get {
                return this.checkOutUserIdField;
            }
            set {
                this.checkOutUserIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class Secret {
        
        private string nameField;
        
        private SecretItem[] itemsField;
        
        private int idField;
        
        private int secretTypeIdField;
        
        private int folderIdField;
        
        private bool isWebLauncherField;
        
        private System.Nullable<int> checkOutMinutesRemainingField;
        
        private System.Nullable<bool> isCheckedOutField;
        
        private string checkOutUserDisplayNameField;
        
        private System.Nullable<int> checkOutUserIdField;
        
        private System.Nullable<bool> isOutOfSyncField;
        
        private System.Nullable<bool> isRestrictedField;
        
        private string outOfSyncReasonField;
        
        private SecretSettings secretSettingsField;
        
        private SecretPermissions secretPermissionsField;
        
        private System.Nullable<bool> activeField;
        
        private bool activeFieldSpecified;
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public SecretItem[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public int SecretTypeId {
            get {
                return this.secretTypeIdField;
            }
            set {
                this.secretTypeIdField = value;
            }
        }
        
        public int FolderId {
            get {
                return this.folderIdField;
            }
            set {
                this.folderIdField = value;
            }
        }
        
        public bool IsWebLauncher {
            get {
                return this.isWebLauncherField;
            }
            set {
                this.isWebLauncherField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> CheckOutMinutesRemaining {
            get {
                return this.checkOutMinutesRemainingField;
            }
            set {
                this.checkOutMinutesRemainingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> IsCheckedOut {
            get {
                return this.isCheckedOutField;
            }
            set {
                this.isCheckedOutField = value;
            }
        }
        
        public string CheckOutUserDisplayName {
            get {
                return this.checkOutUserDisplayNameField;
            }
            set {
                this.checkOutUserDisplayNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> CheckOutUserId {
            get {
                return this.checkOutUserIdField;
            }
            set {
                this.checkOutUserIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> IsOutOfSync {
            get {
                return this.isOutOfSyncField;
            }
            set {
                this.isOutOfSyncField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> IsRestricted {
            get {
                return this.isRestrictedField;
            }
            set {
                this.isRestrictedField = value;
            }
        }
        
        public string OutOfSyncReason {
            get {
                return this.outOfSyncReasonField;
            }
            set {
                this.outOfSyncReasonField = value;
            }
        }
        
        public SecretSettings SecretSettings {
            get {
                return this.secretSettingsField;
            }
            set {
                this.secretSettingsField = value;
            }
        }
        
        public SecretPermissions SecretPermissions {
            get {
                return this.secretPermissionsField;
            }
            set {
                this.secretPermissionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> Active {
            get {
                return this.activeField;
            }
            set {
                this.activeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ActiveSpecified {
            get {
                return this.activeFieldSpecified;
            }
            set {
                this.activeFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class SecretItem {
        
        private string valueField;
        
        private System.Nullable<int> idField;
        
        private System.Nullable<int> fieldIdField;
        
        private string fieldNameField;
        
        private bool isFileField;
        
        private bool isNotesField;
        
        private bool isPasswordField;
        
        private string fieldDisplayNameField;
        
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> FieldId {
            get {
                return this.fieldIdField;
            }
            set {
                this.fieldIdField = value;
            }
        }
        
        public string FieldName {
            get {
                return this.fieldNameField;
            }
            set {
                this.fieldNameField = value;
            }
        }
        
        public bool IsFile {
            get {
                return this.isFileField;
            }
            set {
                this.isFileField = value;
            }
        }
        
        public bool IsNotes {
            get {
                return this.isNotesField;
            }
            set {
                this.isNotesField = value;
            }
        }
        
        public bool IsPassword {
            get {
                return this.isPasswordField;
            }
            set {
                this.isPasswordField = value;
            }
        }
        
        public string FieldDisplayName {
            get {
                return this.fieldDisplayNameField;
            }
            set {
                this.fieldDisplayNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class SecretSettings {
        
        private System.Nullable<bool> autoChangeEnabledField;
        
        private System.Nullable<bool> requiresApprovalForAccessField;
        
        private System.Nullable<bool> requiresCommentField;
        
        private System.Nullable<bool> checkOutEnabledField;
        
        private System.Nullable<bool> checkOutChangePasswordEnabledField;
        
        private System.Nullable<bool> proxyEnabledField;
        
        private System.Nullable<bool> sessionRecordingEnabledField;
        
        private System.Nullable<bool> restrictSshCommandsField;
        
        private System.Nullable<bool> allowOwnersUnrestrictedSshCommandsField;
        
        private System.Nullable<int> privilegedSecretIdField;
        
        private int[] associatedSecretIdsField;
        
        private GroupOrUserRecord[] approversField;
        
        private SshCommandMenuAccessPermission[] sshCommandMenuAccessPermissionsField;
        
        private bool isChangeToSettingsField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> AutoChangeEnabled {
            get {
                return this.autoChangeEnabledField;
            }
            set {
                this.autoChangeEnabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> RequiresApprovalForAccess {
            get {
                return this.requiresApprovalForAccessField;
            }
            set {
                this.requiresApprovalForAccessField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> RequiresComment {
            get {
                return this.requiresCommentField;
            }
            set {
                this.requiresCommentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> CheckOutEnabled {
            get {
                return this.checkOutEnabledField;
            }
            set {
                this.checkOutEnabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> CheckOutChangePasswordEnabled {
            get {
                return this.checkOutChangePasswordEnabledField;
            }
            set {
                this.checkOutChangePasswordEnabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> ProxyEnabled {
            get {
                return this.proxyEnabledField;
            }
            set {
                this.proxyEnabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> SessionRecordingEnabled {
            get {
                return this.sessionRecordingEnabledField;
            }
            set {
                this.sessionRecordingEnabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> RestrictSshCommands {
            get {
                return this.restrictSshCommandsField;
            }
            set {
                this.restrictSshCommandsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> AllowOwnersUnrestrictedSshCommands {
            get {
                return this.allowOwnersUnrestrictedSshCommandsField;
            }
            set {
                this.allowOwnersUnrestrictedSshCommandsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> PrivilegedSecretId {
            get {
                return this.privilegedSecretIdField;
            }
            set {
                this.privilegedSecretIdField = value;
            }
        }
        
        public int[] AssociatedSecretIds {
            get {
                return this.associatedSecretIdsField;
            }
            set {
                this.associatedSecretIdsField = value;
            }
        }
        
        public GroupOrUserRecord[] Approvers {
            get {
                return this.approversField;
            }
            set {
                this.approversField = value;
            }
        }
        
        public SshCommandMenuAccessPermission[] SshCommandMenuAccessPermissions {
            get {
                return this.sshCommandMenuAccessPermissionsField;
            }
            set {
                this.sshCommandMenuAccessPermissionsField = value;
            }
        }
        
        public bool IsChangeToSettings {
            get {
                return this.isChangeToSettingsField;
            }
            set {
                this.isChangeToSettingsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class SshCommandMenuAccessPermission {
        
        private GroupOrUserRecord groupOrUserRecordField;
        
        private int secretIdField;
        
        private string concurrencyIdField;
        
        private string displayNameField;
        
        private string sshCommandMenuNameField;
        
        private bool isUnrestrictedField;
        
        private System.Nullable<int> sshCommandMenuIdField;
        
        public GroupOrUserRecord GroupOrUserRecord {
            get {
                return this.groupOrUserRecordField;
            }
            set {
                this.groupOrUserRecordField = value;
            }
        }
        
        public int SecretId {
            get {
                return this.secretIdField;
            }
            set {
                this.secretIdField = value;
            }
        }
        
        public string ConcurrencyId {
            get {
                return this.concurrencyIdField;
            }
            set {
                this.concurrencyIdField = value;
            }
        }
        
        public string DisplayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
            }
        }
        
        public string SshCommandMenuName {
            get {
                return this.sshCommandMenuNameField;
            }
            set {
                this.sshCommandMenuNameField = value;
            }
        }
        
        public bool IsUnrestricted {
            get {
                return this.isUnrestrictedField;
            }
            set {
                this.isUnrestrictedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> SshCommandMenuId {
            get {
                return this.sshCommandMenuIdField;
            }
            set {
                this.sshCommandMenuIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1586.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:thesecretserver.com")]
    public partial class SecretPermissions {
        
        private bool currentUserHasViewField;
        
        private bool currentUserHasEditField;
        
        private bool currentUserHasOwnerField;
        
        private System.Nullable<bool> inheritPermissionsEnabledField;
        
        private bool isChangeToPermissionsField;
        
        private Permission[] permissionsField;
        
        public bool CurrentUserHasView {
            get {
                return this.currentUserHasViewField;
            }
            set {
                this.currentUserHasViewField = value;
            }
        }
        
        public bool CurrentUserHasEdit {
            get {
                return this.currentUserHasEditField;
            }
            set {
                this.currentUserHasEditField = value;
            }
        }
        
        public bool CurrentUserHasOwner {
            get {
                return this.currentUserHasOwnerField;
            }
            set {
                this.currentUserHasOwnerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> InheritPermissionsEnabled {
            get {
                return this.inheritPermissionsEnabledField;
            }
            set {
                this.inheritPermissionsEnabledField = value;
            }
        }
        
        public bool IsChangeToPermissions {
            get {
                return this.isChangeToPermissionsField;
            }
            set {
                this.isChangeToPermissionsField = value;
            }
        }
        
        public Permission[] Permissions {
            get {
                return this.permissionsField;
            }
            set {
                this.permissionsField = value;
            }
        }
    }
}
