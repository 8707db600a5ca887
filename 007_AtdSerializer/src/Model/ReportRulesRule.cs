namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("ReportRulesRule", Namespace="", AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ReportRulesRule {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<ReportRulesRuleLossThreshold> _lossThreshold;
        
        [System.Xml.Serialization.XmlElementAttribute("LossThreshold", Namespace="")]
        public System.Collections.ObjectModel.Collection<ReportRulesRuleLossThreshold> LossThreshold {
            get {
                return this._lossThreshold;
            }
            set {
                this._lossThreshold = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LossThresholdSpecified {
            get {
                return (LossThreshold.Count != 0);
            }
        }

        public ReportRulesRule() {
            this._lossThreshold = new System.Collections.ObjectModel.Collection<ReportRulesRuleLossThreshold>();
        }

        [System.Xml.Serialization.XmlElementAttribute("MaxLength", Namespace="")]
        public ReportRulesRuleMaxLength MaxLength {
            get;
            set;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute("LossPerConnector", Namespace="")]
        public float LossPerConnectorValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool LossPerConnectorValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public float? LossPerConnector
        {
            get
            {
                if (LossPerConnectorValueSpecified)
                {
                    return LossPerConnectorValue;
                }
                return default(float?);
            }
            set
            {
                LossPerConnectorValue = value.GetValueOrDefault();
                LossPerConnectorValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute("LossPerSplice", Namespace="")]
        public float LossPerSpliceValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool LossPerSpliceValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public float? LossPerSplice
        {
            get
            {
                if (LossPerSpliceValueSpecified)
                {
                    return LossPerSpliceValue;
                }
                return default(float?);
            }
            set
            {
                LossPerSpliceValue = value.GetValueOrDefault();
                LossPerSpliceValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute("LossPerTestCordToTestCord", Namespace="")]
        public double LossPerTestCordToTestCordValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool LossPerTestCordToTestCordValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double? LossPerTestCordToTestCord
        {
            get
            {
                if (LossPerTestCordToTestCordValueSpecified)
                {
                    return LossPerTestCordToTestCordValue;
                }
                return default(double?);
            }
            set
            {
                LossPerTestCordToTestCordValue = value.GetValueOrDefault();
                LossPerTestCordToTestCordValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute("LossPerTestCordToFUT", Namespace="")]
        public double LossPerTestCordToFUTValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool LossPerTestCordToFUTValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double? LossPerTestCordToFUT
        {
            get
            {
                if (LossPerTestCordToFUTValueSpecified)
                {
                    return LossPerTestCordToFUTValue;
                }
                return default(double?);
            }
            set
            {
                LossPerTestCordToFUTValue = value.GetValueOrDefault();
                LossPerTestCordToFUTValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Name", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Name {
            get;
            set;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("FiberType", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TestPortTypes FiberTypeValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool FiberTypeValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TestPortTypes? FiberType
        {
            get
            {
                if (FiberTypeValueSpecified)
                {
                    return FiberTypeValue;
                }
                return default(TestPortTypes?);
            }
            set
            {
                FiberTypeValue = value.GetValueOrDefault();
                FiberTypeValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Description", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Description {
            get;
            set;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("LossType", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RuleTypes LossTypeValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool LossTypeValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public RuleTypes? LossType
        {
            get
            {
                if (LossTypeValueSpecified)
                {
                    return LossTypeValue;
                }
                return default(RuleTypes?);
            }
            set
            {
                LossTypeValue = value.GetValueOrDefault();
                LossTypeValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("StdType", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public StandardsTypes StdTypeValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool StdTypeValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public StandardsTypes? StdType
        {
            get
            {
                if (StdTypeValueSpecified)
                {
                    return StdTypeValue;
                }
                return default(StandardsTypes?);
            }
            set
            {
                StdTypeValue = value.GetValueOrDefault();
                StdTypeValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("LossThreshType", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RuleLossTypes LossThreshTypeValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool LossThreshTypeValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public RuleLossTypes? LossThreshType
        {
            get
            {
                if (LossThreshTypeValueSpecified)
                {
                    return LossThreshTypeValue;
                }
                return default(RuleLossTypes?);
            }
            set
            {
                LossThreshTypeValue = value.GetValueOrDefault();
                LossThreshTypeValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("PowerUnits", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PowerUnits PowerUnitsValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool PowerUnitsValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public PowerUnits? PowerUnits
        {
            get
            {
                if (PowerUnitsValueSpecified)
                {
                    return PowerUnitsValue;
                }
                return default(PowerUnits?);
            }
            set
            {
                PowerUnitsValue = value.GetValueOrDefault();
                PowerUnitsValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("CatType", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CategoryTypes CatTypeValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool CatTypeValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public CategoryTypes? CatType
        {
            get
            {
                if (CatTypeValueSpecified)
                {
                    return CatTypeValue;
                }
                return default(CategoryTypes?);
            }
            set
            {
                CatTypeValue = value.GetValueOrDefault();
                CatTypeValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("FTA", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public FiberTypeActual FTAValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool FTAValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FiberTypeActual? FTA
        {
            get
            {
                if (FTAValueSpecified)
                {
                    return FTAValue;
                }
                return default(FiberTypeActual?);
            }
            set
            {
                FTAValue = value.GetValueOrDefault();
                FTAValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("UseType", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public UseTypes UseTypeValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool UseTypeValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public UseTypes? UseType
        {
            get
            {
                if (UseTypeValueSpecified)
                {
                    return UseTypeValue;
                }
                return default(UseTypes?);
            }
            set
            {
                UseTypeValue = value.GetValueOrDefault();
                UseTypeValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("CalculationToUse", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CalculationTypes CalculationToUseValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool CalculationToUseValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public CalculationTypes? CalculationToUse
        {
            get
            {
                if (CalculationToUseValueSpecified)
                {
                    return CalculationToUseValue;
                }
                return default(CalculationTypes?);
            }
            set
            {
                CalculationToUseValue = value.GetValueOrDefault();
                CalculationToUseValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("LengthThreshType", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LengthThreshTypes LengthThreshTypeValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool LengthThreshTypeValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LengthThreshTypes? LengthThreshType
        {
            get
            {
                if (LengthThreshTypeValueSpecified)
                {
                    return LengthThreshTypeValue;
                }
                return default(LengthThreshTypes?);
            }
            set
            {
                LengthThreshTypeValue = value.GetValueOrDefault();
                LengthThreshTypeValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Editable", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool EditableValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool EditableValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool? Editable
        {
            get
            {
                if (EditableValueSpecified)
                {
                    return EditableValue;
                }
                return default(bool?);
            }
            set
            {
                EditableValue = value.GetValueOrDefault();
                EditableValueSpecified = value.HasValue;
            }
        }
    }
}
