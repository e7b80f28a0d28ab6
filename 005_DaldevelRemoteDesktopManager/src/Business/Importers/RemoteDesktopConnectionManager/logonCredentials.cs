using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RemoteDesktopConnectionManager {

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class logonCredentials {
        private string userNameField;
        private string domainField;
        private string inheritField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string userName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string domain {
            get {
                return this.domainField;
            }
            set {
                this.domainField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string inherit {
            get {
                return this.inheritField;
            }
            set {
                this.inheritField = value;
            }
        }
    }
}
