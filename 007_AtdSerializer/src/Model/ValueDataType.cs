using System;

namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ValueDataType", Namespace="")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(InstrumentDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PowerValueDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MeasurementDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ThresholdDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LengthDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PowerDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PowerThresholdDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CertificationFiberTypeTestMethodCordLengthData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CertificationFiberTypeLengthData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CertificationFiberTypeMarginal))]
    public class ValueDataType : WavelengthDataType {
        
        /// <remarks/>
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Value", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double ValueValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool ValueValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double? Value {
            get {
                if ((ValueValueSpecified == true)) {
                    return ValueValue;
                }
                else {
                    return null;
                }
            }
            set {
                ValueValue = value.GetValueOrDefault();
                ValueValueSpecified = (value != null);
            }
        }
    }
}
