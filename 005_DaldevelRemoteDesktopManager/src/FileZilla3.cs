using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
public class FileZilla3
{

    private FileZilla3Servers[] itemsField;

    [System.Xml.Serialization.XmlElementAttribute("Servers", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public FileZilla3Servers[] Items
    {
        get
        {
            return this.itemsField;
        }
        set
        {
            this.itemsField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
public class FileZilla3Servers
{

    private FileZilla3ServersServer[] serverField;

    [System.Xml.Serialization.XmlElementAttribute("Server", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public FileZilla3ServersServer[] Server
    {
        get
        {
            return this.serverField;
        }
        set
        {
            this.serverField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
public class FileZilla3ServersServer
{

    private string hostField;

    private string portField;

    private string protocolField;

    private string typeField;

    private string userField;

    private string passField;

    private string logontypeField;

    private string timezoneOffsetField;

    private string pasvModeField;

    private string maximumMultipleConnectionsField;

    private string encodingTypeField;

    private string bypassProxyField;

    private string nameField;

    private string commentsField;

    private string localDirField;

    private string remoteDirField;

    private string syncBrowsingField;

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string Host
    {
        get
        {
            return this.hostField;
        }
        set
        {
            this.hostField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string Port
    {
        get
        {
            return this.portField;
        }
        set
        {
            this.portField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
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

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string Type
    {
        get
        {
            return this.typeField;
        }
        set
        {
            this.typeField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string User
    {
        get
        {
            return this.userField;
        }
        set
        {
            this.userField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string Pass
    {
        get
        {
            return this.passField;
        }
        set
        {
            this.passField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string Logontype
    {
        get
        {
            return this.logontypeField;
        }
        set
        {
            this.logontypeField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string TimezoneOffset
    {
        get
        {
            return this.timezoneOffsetField;
        }
        set
        {
            this.timezoneOffsetField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string PasvMode
    {
        get
        {
            return this.pasvModeField;
        }
        set
        {
            this.pasvModeField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string MaximumMultipleConnections
    {
        get
        {
            return this.maximumMultipleConnectionsField;
        }
        set
        {
            this.maximumMultipleConnectionsField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string EncodingType
    {
        get
        {
            return this.encodingTypeField;
        }
        set
        {
            this.encodingTypeField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string BypassProxy
    {
        get
        {
            return this.bypassProxyField;
        }
        set
        {
            this.bypassProxyField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string Name
    {
        get
        {
            return this.nameField;
        }
        set
        {
            this.nameField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string Comments
    {
        get
        {
            return this.commentsField;
        }
        set
        {
            this.commentsField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string LocalDir
    {
        get
        {
            return this.localDirField;
        }
        set
        {
            this.localDirField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string RemoteDir
    {
        get
        {
            return this.remoteDirField;
        }
        set
        {
            this.remoteDirField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SyncBrowsing
    {
        get
        {
            return this.syncBrowsingField;
        }
        set
        {
            this.syncBrowsingField = value;
        }
    }
}
