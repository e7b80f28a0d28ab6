using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RemoteDesktopConnectionManager {

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class gatewaySettings {
        private string inheritField;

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
