namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("CertificationFiberTypeMandrelData", Namespace="", AnonymousType=true)]
    public class CertificationFiberTypeMandrelData {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Size")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public float SizeValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool SizeValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public float? Size {
            get {
                if (SizeValueSpecified) {
                    return SizeValue;
                }
                else {
                    return default;
                }
            }
            set {
                SizeValue = value.GetValueOrDefault();
                SizeValueSpecified = value.HasValue;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Units")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public DistanceUnitTypes UnitsValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool UnitsValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DistanceUnitTypes? Units {
            get {
                if (UnitsValueSpecified) {
                    return UnitsValue;
                }
                else {
                    return default;
                }
            }
            set {
                UnitsValue = value.GetValueOrDefault();
                UnitsValueSpecified = value.HasValue;
            }
        }
    }
}
