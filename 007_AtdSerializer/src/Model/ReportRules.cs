namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    using System.Collections.ObjectModel;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ReportRules", Namespace = "", AnonymousType = true)]
    public class ReportRules {

        private Collection<ReportRulesRule> _rule;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Rule")]
        public Collection<ReportRulesRule> Rule {
            get {
                return this._rule;
            }
            set {
                this._rule = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RuleSpecified {
            get {
                return (this.Rule.Count != 0);
            }
        }

        public ReportRules() {
            this._rule = new Collection<ReportRulesRule>();
        }
    }
}
