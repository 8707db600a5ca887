namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    using System.Collections.ObjectModel;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ReportJob", Namespace = "", AnonymousType = true)]
    public class ReportJob {

        private Collection<ReportJobRoute> _route;

        public ReportJob() {
            this._route = new Collection<ReportJobRoute>();
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Contractor")]
        public ReportJobContractor Contractor {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Customer")]
        public ReportJobCustomer Customer {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Route")]
        public Collection<ReportJobRoute> Route {
            get {
                return this._route;
            }
            set {
                this._route = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RouteSpecified {
            get {
                return (this.Route.Count != 0);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public ushort SerializeID {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        public string Name {
            get;
            set;
        }
    }
}
