using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RemoteDesktopConnectionManager {

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class properties {
        private string nameField;
        private logonCredentials[] logonCredentialsField;
        private connectionSettings[] connectionSettingsField;
        private gatewaySettings[] gatewaySettingsField;
        private remoteDesktop[] remoteDesktopField;
        private localResources[] localResourcesField;
        private securitySettings[] securitySettingsField;
        private displaySettings[] displaySettingsField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("logonCredentials")]
        public logonCredentials[] logonCredentials {
            get {
                return this.logonCredentialsField;
            }
            set {
                this.logonCredentialsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("connectionSettings")]
        public connectionSettings[] connectionSettings {
            get {
                return this.connectionSettingsField;
            }
            set {
                this.connectionSettingsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("gatewaySettings")]
        public gatewaySettings[] gatewaySettings {
            get {
                return this.gatewaySettingsField;
            }
            set {
                this.gatewaySettingsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("remoteDesktop")]
        public remoteDesktop[] remoteDesktop {
            get {
                return this.remoteDesktopField;
            }
            set {
                this.remoteDesktopField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("localResources")]
        public localResources[] localResources {
            get {
                return this.localResourcesField;
            }
            set {
                this.localResourcesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("securitySettings")]
        public securitySettings[] securitySettings {
            get {
                return this.securitySettingsField;
            }
            set {
                this.securitySettingsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("displaySettings")]
        public displaySettings[] displaySettings {
            get {
                return this.displaySettingsField;
            }
            set {
                this.displaySettingsField = value;
            }
        }
    }
}
