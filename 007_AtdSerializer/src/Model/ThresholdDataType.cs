using System;

namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ThresholdDataType", Namespace="")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LengthDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PowerThresholdDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CertificationFiberTypeLengthData))]
    public class ThresholdDataType : InstrumentDataType {
        
        /// <remarks/>
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("ThresholdState", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ThresholdStates ThresholdStateValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool ThresholdStateValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ThresholdStates? ThresholdState {
            get {
                if ((ThresholdStateValueSpecified == true)) {
                    return ThresholdStateValue;
                }
                else {
                    return null;
                }
            }
            set {
                ThresholdStateValue = value.GetValueOrDefault();
                ThresholdStateValueSpecified = (value != null);
            }
        }

        /// <remarks/>
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("ThresholdDiffMax", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double ThresholdDiffMaxValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool ThresholdDiffMaxValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double? ThresholdDiffMax {
            get {
                if ((ThresholdDiffMaxValueSpecified == true)) {
                    return ThresholdDiffMaxValue;
                }
                else {
                    return null;
                }
            }
            set {
                ThresholdDiffMaxValue = value.GetValueOrDefault();
                ThresholdDiffMaxValueSpecified = (value != null);
            }
        }

        /// <remarks/>
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("ThresholdDiffMin", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double ThresholdDiffMinValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool ThresholdDiffMinValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double? ThresholdDiffMin {
            get {
                if ((ThresholdDiffMinValueSpecified == true)) {
                    return ThresholdDiffMinValue;
                }
                else {
                    return null;
                }
            }
            set {
                ThresholdDiffMinValue = value.GetValueOrDefault();
                ThresholdDiffMinValueSpecified = (value != null);
            }
        }
    }
}
