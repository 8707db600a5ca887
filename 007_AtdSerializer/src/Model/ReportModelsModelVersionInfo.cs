namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("ReportModelsModelVersionInfo", Namespace="")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ReportModelsModelVersionInfo : VersionInfoType {
    }
}
