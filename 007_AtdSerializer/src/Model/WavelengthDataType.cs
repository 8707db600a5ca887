using System;

namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("WavelengthDataType", Namespace="")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(InstrumentDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ValueDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PowerValueDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MeasurementDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ThresholdDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LengthDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PowerDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PowerThresholdDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CertificationFiberTypeTestMethodCordLengthData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CertificationFiberTypeLengthData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CertificationFiberTypeMarginal))]
    public class WavelengthDataType {
        
        /// <remarks/>
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("WL", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int WLValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool WLValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? WL {
            get {
                if ((WLValueSpecified == true)) {
                    return WLValue;
                }
                else {
                    return null;
                }
            }
            set {
                WLValue = value.GetValueOrDefault();
                WLValueSpecified = (value != null);
            }
        }

        /// <remarks/>
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("WLUnits", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public WavlengthUnitTypes WLUnitsValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool WLUnitsValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public WavlengthUnitTypes? WLUnits {
            get {
                if ((WLUnitsValueSpecified == true)) {
                    return WLUnitsValue;
                }
                else {
                    return null;
                }
            }
            set {
                WLUnitsValue = value.GetValueOrDefault();
                WLUnitsValueSpecified = (value != null);
            }
        }
    }
}
