/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intel.com/platform/client/HardwareAsset/2004/01")]
public class AssetDataType {
    
    private uint assetTypeField;
    
    private uint assetSizeField;
    
    private byte[] assetDataField;
    
    /// <remarks/>
    public uint AssetType {
        get {
            return this.assetTypeField;
        }
        set {
            this.assetTypeField = value;
        }
    }
    
    /// <remarks/>
    public uint AssetSize {
        get {
            return this.assetSizeField;
        }
        set {
            this.assetSizeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
    public byte[] AssetData {
        get {
            return this.assetDataField;
        }
        set {
            this.assetDataField = value;
        }
    }
}
