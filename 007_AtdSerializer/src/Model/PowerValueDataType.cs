using System;

namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("PowerValueDataType", Namespace="")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CertificationFiberTypeMarginal))]
    public class PowerValueDataType : ValueDataType {
        
        /// <remarks/>
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Units", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PowerUnits UnitsValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool UnitsValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public PowerUnits? Units {
            get {
                if ((UnitsValueSpecified == true)) {
                    return UnitsValue;
                }
                else {
                    return null;
                }
            }
            set {
                UnitsValue = value.GetValueOrDefault();
                UnitsValueSpecified = (value != null);
            }
        }
    }
}
