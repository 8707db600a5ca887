using System;

namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("MeasurementDataType", Namespace="")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(InstrumentDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PowerDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ThresholdDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PowerThresholdDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CertificationFiberTypeTestMethodCordLengthData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LengthDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CertificationFiberTypeLengthData))]
    public class MeasurementDataType : ValueDataType {
        
        /// <remarks/>
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Direction", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TestDirections DirectionValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool DirectionValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TestDirections? Direction {
            get {
                if ((DirectionValueSpecified == true)) {
                    return DirectionValue;
                }
                else {
                    return null;
                }
            }
            set {
                DirectionValue = value.GetValueOrDefault();
                DirectionValueSpecified = (value != null);
            }
        }

        /// <remarks/>
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("TimeStamp", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="dateTime")]
        public System.DateTime TimeStampValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool TimeStampValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.DateTime? TimeStamp {
            get {
                if ((TimeStampValueSpecified == true)) {
                    return TimeStampValue;
                }
                else {
                    return null;
                }
            }
            set {
                TimeStampValue = value.GetValueOrDefault();
                TimeStampValueSpecified = (value != null);
            }
        }
    }
}
