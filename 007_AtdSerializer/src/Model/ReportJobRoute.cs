namespace AtdSerializer.Model {
using System.Xml.Serialization;
using System.Collections.ObjectModel;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ReportJobRoute", Namespace="", AnonymousType=true)]
    public class ReportJobRoute {
        
        private Collection<ReportJobRouteCable> _cable;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Cable")]
        public Collection<ReportJobRouteCable> Cable {
            get {
                return this._cable;
            }
            set {
                this._cable = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CableSpecified {
            get {
                return (this.Cable.Count != 0);
            }
        }

        public ReportJobRoute() {
            this._cable = new Collection<ReportJobRouteCable>();
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("End1")]
        public string End1 {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("End2")]
        public string End2 {
            get;
            set;
        }
    }
}
