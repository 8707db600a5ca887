using System;

namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("InstrumentInfoType", Namespace="")]
    public class InstrumentInfoType {
        
        /// <remarks/>
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("MainOrRemote", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public UnitModes MainOrRemoteValue {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool MainOrRemoteValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public UnitModes? MainOrRemote {
            get {
                if ((MainOrRemoteValueSpecified == true)) {
                    return MainOrRemoteValue;
                }
                else {
                    return null;
                }
            }
            set {
                MainOrRemoteValue = value.GetValueOrDefault();
                MainOrRemoteValueSpecified = (value != null);
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("InstrumentType", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string InstrumentType {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("LocatedAt", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string LocatedAt {
            get;
            set;
        }
        
        /// <remarks/>
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("CreatedOrModified", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public FileModificationTypes CreatedOrModifiedValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
	    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool CreatedOrModifiedValueSpecified {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FileModificationTypes? CreatedOrModified {
            get {
                if ((CreatedOrModifiedValueSpecified == true)) {
                    return CreatedOrModifiedValue;
                }
                else {
                    return null;
                }
            }
            set {
                CreatedOrModifiedValue = value.GetValueOrDefault();
                CreatedOrModifiedValueSpecified = (value != null);
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("ModelKey", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ModelKey {
            get;
            set;
        }
    }
}
