namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    using System.Collections.ObjectModel;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ReportJobRouteCable", Namespace = "", AnonymousType = true)]
    public class ReportJobRouteCable {

        private Collection<CertificationFiberType> _fiber;

        private Collection<ReportJobRouteCableRuleInfo> _ruleInfo;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Fiber")]
        public Collection<CertificationFiberType> Fiber {
            get {
                return this._fiber;
            }
            set {
                this._fiber = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FiberSpecified {
            get {
                return (this.Fiber.Count != 0);
            }
        }
        
        public ReportJobRouteCable() {
            this._fiber = new Collection<CertificationFiberType>();
            this._ruleInfo = new Collection<ReportJobRouteCableRuleInfo>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RuleInfo")]
        public Collection<ReportJobRouteCableRuleInfo> RuleInfo {
            get {
                return this._ruleInfo;
            }
            set {
                this._ruleInfo = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RuleInfoSpecified {
            get {
                return (this.RuleInfo.Count != 0);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("CableID")]
        public string CableID {
            get;
            set;
        }
    }
}
