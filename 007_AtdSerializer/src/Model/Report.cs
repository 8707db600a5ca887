namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    using System.Collections.ObjectModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("Report", Namespace="", AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("Report", Namespace="")]
    public class Report {
        
        private Collection<ReportJob> _job;
        
        private Collection<ReportRules> _rules;
        
        private Collection<ReportModels> _models;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Job")]
        public Collection<ReportJob> Job {
            get {
                return this._job;
            }
            set {
                this._job = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool JobSpecified {
            get {
                return (this.Job.Count != 0);
            }
        }

        public Report() { 
            this._job = new Collection<ReportJob>();
            this._rules = new Collection<ReportRules>();
            this._models = new Collection<ReportModels>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Rules")]
        public Collection<ReportRules> Rules {
            get {
                return this._rules;
            }
            set {
                this._rules = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RulesSpecified {
            get {
                return (this.Rules.Count != 0);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Models")]
        public Collection<ReportModels> Models {
            get {
                return this._models;
            }
            set {
                this._models = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ModelsSpecified {
            get {
                return (this.Models.Count != 0);
            }
        }
       
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Version")]
        public string Version {
            get;
            set;
        }

        internal static readonly string SCHEMA_VERSION = "1.0.7";
    }
}
