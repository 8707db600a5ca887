namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("ReportRulesRuleMaxLength", Namespace="")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ReportRulesRuleMaxLength {
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get;
            set;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Units", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DistanceUnitTypes UnitsValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool UnitsValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DistanceUnitTypes? Units
        {
            get
            {
                if (UnitsValueSpecified)
                {
                    return UnitsValue;
                }
                return default(DistanceUnitTypes?);
            }
            set
            {
                UnitsValue = value.GetValueOrDefault();
                UnitsValueSpecified = value.HasValue;
            }
        }
    }
}
