using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RemoteDesktopConnectionManager {

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class connectionSettings {
        private string connectToConsoleField;
        private string startProgramField;
        private string workingDirField;
        private string portField;
        private string inheritField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string connectToConsole {
            get {
                return this.connectToConsoleField;
            }
            set {
                this.connectToConsoleField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string startProgram {
            get {
                return this.startProgramField;
            }
            set {
                this.startProgramField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string workingDir {
            get {
                return this.workingDirField;
            }
            set {
                this.workingDirField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string port {
            get {
                return this.portField;
            }
            set {
                this.portField = value;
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
