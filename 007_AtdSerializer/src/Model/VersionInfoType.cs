using System;

namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("VersionInfoType", Namespace="")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ReportModelsModelVersionInfo))]
    public class VersionInfoType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("InstrumentType", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string InstrumentType {
            get;
            set;
        }
        
        /// <remarks/>
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("VersionType", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public VersionTypes VersionTypeValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool VersionTypeValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public VersionTypes? VersionType {
            get {
                if ((VersionTypeValueSpecified == true)) {
                    return VersionTypeValue;
                }
                else {
                    return null;
                }
            }
            set {
                VersionTypeValue = value.GetValueOrDefault();
                VersionTypeValueSpecified = (value != null);
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Version", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Version {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("SerialNumber", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SerialNumber {
            get;
            set;
        }
    }
}
