using System;

namespace AtdSerializer.Model {
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("InstrumentDataType", Namespace="")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LengthDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PowerDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ThresholdDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PowerThresholdDataType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CertificationFiberTypeLengthData))]
    public class InstrumentDataType : MeasurementDataType {
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private Collection<InstrumentInfoType> _instrumentInfo;

        public InstrumentDataType() {
            _instrumentInfo = new Collection<InstrumentInfoType>();
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InstrumentInfo", Namespace="")]
        public Collection<InstrumentInfoType> InstrumentInfo {
            get {
                return _instrumentInfo;
            }
            set {
                _instrumentInfo = value;
            }
        }
    }
}
