namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("ReportModelsModel", Namespace="", AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ReportModelsModel {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<string> _serialNumber;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<ReportModelsModelVersionInfo> _versionInfo;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<System.DateTime> _timeStamp;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<System.DateTime> _calDate;
        
        [System.Xml.Serialization.XmlElementAttribute("SerialNumber", Namespace="")]
        public System.Collections.ObjectModel.Collection<string> SerialNumber {
            get {
                return this._serialNumber;
            }
            set {
                this._serialNumber = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SerialNumberSpecified {
            get {
                return (SerialNumber.Count != 0);
            }
        }

        public ReportModelsModel() {
            this._serialNumber = new System.Collections.ObjectModel.Collection<string>();
            this._versionInfo = new System.Collections.ObjectModel.Collection<ReportModelsModelVersionInfo>();
            this._timeStamp = new System.Collections.ObjectModel.Collection<System.DateTime>();
            this._calDate = new System.Collections.ObjectModel.Collection<System.DateTime>();
        }

        [System.Xml.Serialization.XmlElementAttribute("VersionInfo", Namespace="")]
        public System.Collections.ObjectModel.Collection<ReportModelsModelVersionInfo> VersionInfo {
            get {
                return this._versionInfo;
            }
            set {
                this._versionInfo = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VersionInfoSpecified {
            get {
                return (VersionInfo.Count != 0);
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("TimeStamp", Namespace="", DataType="dateTime")]
        public System.Collections.ObjectModel.Collection<System.DateTime> TimeStamp {
            get {
                return this._timeStamp;
            }
            set {
                this._timeStamp = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeStampSpecified {
            get {
                return (TimeStamp.Count != 0);
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("CalDate", Namespace="", DataType="dateTime")]
        public System.Collections.ObjectModel.Collection<System.DateTime> CalDate {
            get {
                return this._calDate;
            }
            set {
                this._calDate = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CalDateSpecified {
            get {
                return (CalDate.Count != 0);
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Name", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Name {
            get;
            set;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Type", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ModelTypes TypeValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool TypeValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ModelTypes? Type
        {
            get
            {
                if (TypeValueSpecified)
                {
                    return TypeValue;
                }
                return default(ModelTypes?);
            }
            set
            {
                TypeValue = value.GetValueOrDefault();
                TypeValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Key", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Key {
            get;
            set;
        }
    }
}
