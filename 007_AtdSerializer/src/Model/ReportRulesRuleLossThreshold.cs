namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("ReportRulesRuleLossThreshold", Namespace="", AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ReportRulesRuleLossThreshold {
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("WL", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int WLValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool WLValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? WL
        {
            get
            {
                if (WLValueSpecified)
                {
                    return WLValue;
                }
                return default(int?);
            }
            set
            {
                WLValue = value.GetValueOrDefault();
                WLValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Max", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public float MaxValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool MaxValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public float? Max
        {
            get
            {
                if (MaxValueSpecified)
                {
                    return MaxValue;
                }
                return default(float?);
            }
            set
            {
                MaxValue = value.GetValueOrDefault();
                MaxValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Min", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public float MinValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool MinValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public float? Min
        {
            get
            {
                if (MinValueSpecified)
                {
                    return MinValue;
                }
                return default(float?);
            }
            set
            {
                MinValue = value.GetValueOrDefault();
                MinValueSpecified = value.HasValue;
            }
        }
    }
}
