[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.3038")]
[System.Xml.Serialization.XmlType(Namespace = "http://www.vendor.example/BelsaNixAgent.xsd")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class Log
{
    private long logIDField;
    private string userIDField;
    private System.DateTime timestampField;
    private eventType triggerField;
    private string terminalSNField;
    private string senderField;
    private PhotoPart photoPartField;

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public long logID
    {
        get { return logIDField; }
        set { logIDField = value; }
    }

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
    public string userID
    {
        get { return userIDField; }
        set { userIDField = value; }
    }

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public System.DateTime timestamp
    {
        get { return timestampField; }
        set { timestampField = value; }
    }

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public eventType trigger
    {
        get { return triggerField; }
        set { triggerField = value; }
    }

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
    public string terminalSN
    {
        get { return terminalSNField; }
        set { terminalSNField = value; }
    }

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
    public string sender
    {
        get { return senderField; }
        set { senderField = value; }
    }

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
    public PhotoPart photoPart
    {
        get { return photoPartField; }
        set { photoPartField = value; }
    }

    public Log()
    {
    }
}

[System.Serializable]
[System.Xml.Serialization.XmlType(Namespace = "http://www.vendor.example/BelsaNixAgent.xsd")]
[System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class PhotoPart
{
    private System.Nullable<bool> hasPhotoField;
    private bool hasPhotoFieldSpecified;
    private byte[] photoDataField;

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
    public System.Nullable<bool> hasPhoto
    {
        get { return hasPhotoField; }
        set { hasPhotoField = value; }
    }

    [System.Xml.Serialization.XmlIgnore]
    public bool hasPhotoSpecified
    {
        get { return hasPhotoFieldSpecified; }
        set { hasPhotoFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "base64Binary", IsNullable = true)]
    public byte[] photoData
    {
        get { return photoDataField; }
        set { photoDataField = value; }
    }

    public PhotoPart()
    {
    }
}

[System.Serializable]
[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.3038")]
[System.Xml.Serialization.XmlType(Namespace = "http://www.vendor.example/BelsaNixAgent.xsd")]
[System.ComponentModel.DesignerCategory("code")]
public class eLog
{
    private byte[] encryptedLogField;
    private PhotoPart photoField;

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "base64Binary")]
    public byte[] encryptedLog
    {
        get { return encryptedLogField; }
        set { encryptedLogField = value; }
    }

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
    public PhotoPart photo
    {
        get { return photoField; }
        set { photoField = value; }
    }

    public eLog()
    {
    }
}
