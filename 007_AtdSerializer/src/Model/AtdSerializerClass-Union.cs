namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("PowerThresholdDataType", Namespace="")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PowerThresholdDataType : ThresholdDataType {
        [System.ComponentModel.DefaultValueAttribute(PowerUnits.DBm)]
        [System.Xml.Serialization.XmlAttribute("Units", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PowerUnits Units {
            get {
                return this._units;
            }
            set {
                this._units = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Reference", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double ReferenceValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool ReferenceValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double? Reference {
            get {
                if ((this.ReferenceValueSpecified == true)) {
                    return this.ReferenceValue;
                }
                else {
                    return default(double?);
                }
            }
            set {
                this.ReferenceValue = value.GetValueOrDefault();
                this.ReferenceValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("RefTimeStamp", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="dateTime")]
        public System.DateTime RefTimeStampValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool RefTimeStampValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> RefTimeStamp {
            get {
                if ((this.RefTimeStampValueSpecified == true)) {
                    return this.RefTimeStampValue;
                }
                else {
                    return default(System.Nullable<System.DateTime>);
                }
            }
            set {
                this.RefTimeStampValue = value.GetValueOrDefault();
                this.RefTimeStampValueSpecified = (value != null);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private PowerUnits _units = PowerUnits.DBm;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("PowerDataType", Namespace="")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PowerDataType : InstrumentDataType {
        [System.ComponentModel.DefaultValueAttribute(PowerUnits.DBm)]
        [System.Xml.Serialization.XmlAttribute("Units", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PowerUnits Units {
            get {
                return this._units;
            }
            set {
                this._units = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Reference", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public double ReferenceValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool ReferenceValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double? Reference {
            get {
                if ((this.ReferenceValueSpecified == true)) {
                    return this.ReferenceValue;
                }
                else {
                    return default(double?);
                }
            }
            set {
                this.ReferenceValue = value.GetValueOrDefault();
                this.ReferenceValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("RefTimeStamp", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="dateTime")]
        public System.DateTime RefTimeStampValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool RefTimeStampValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Nullable<System.DateTime> RefTimeStamp {
            get {
                if ((this.RefTimeStampValueSpecified == true)) {
                    return this.RefTimeStampValue;
                }
                else {
                    return default(System.Nullable<System.DateTime>);
                }
            }
            set {
                this.RefTimeStampValue = value.GetValueOrDefault();
                this.RefTimeStampValueSpecified = (value != null);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private PowerUnits _units = PowerUnits.DBm;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("PowerFiberType", Namespace="")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PowerFiberType {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<PowerDataType> _powerData;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PowerData", Namespace="")]
        public System.Collections.ObjectModel.Collection<PowerDataType> PowerData {
            get {
                return this._powerData;
            }
            set {
                this._powerData = value;
            }
        }
        
        public PowerFiberType() {
            this._powerData = new System.Collections.ObjectModel.Collection<PowerDataType>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SerializeID", Namespace="")]
        public ushort SerializeID {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("FiberNumber", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int FiberNumberValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool FiberNumberValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? FiberNumber {
            get {
                if ((this.FiberNumberValueSpecified == true)) {
                    return this.FiberNumberValue;
                }
                else {
                    return default(int?);
                }
            }
            set {
                this.FiberNumberValue = value.GetValueOrDefault();
                this.FiberNumberValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("TestPort", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TestPortTypes TestPortValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool TestPortValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TestPortTypes? TestPort {
            get {
                if ((this.TestPortValueSpecified == true)) {
                    return this.TestPortValue;
                }
                else {
                    return default(TestPortTypes?);
                }
            }
            set {
                this.TestPortValue = value.GetValueOrDefault();
                this.TestPortValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("TestInDirection", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TestInDirections TestInDirectionValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool TestInDirectionValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TestInDirections? TestInDirection {
            get {
                if ((this.TestInDirectionValueSpecified == true)) {
                    return this.TestInDirectionValue;
                }
                else {
                    return default(TestInDirections?);
                }
            }
            set {
                this.TestInDirectionValue = value.GetValueOrDefault();
                this.TestInDirectionValueSpecified = (value != null);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("PowerThresholdFiberType", Namespace="")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CertificationFiberType))]
    public class PowerThresholdFiberType {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<PowerThresholdDataType> _powerData;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PowerData", Namespace="")]
        public System.Collections.ObjectModel.Collection<PowerThresholdDataType> PowerData {
            get {
                return this._powerData;
            }
            set {
                this._powerData = value;
            }
        }
        
        public PowerThresholdFiberType() {
            this._powerData = new System.Collections.ObjectModel.Collection<PowerThresholdDataType>();
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("FiberNumber", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int FiberNumberValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool FiberNumberValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? FiberNumber {
            get {
                if ((this.FiberNumberValueSpecified == true)) {
                    return this.FiberNumberValue;
                }
                else {
                    return default(int?);
                }
            }
            set {
                this.FiberNumberValue = value.GetValueOrDefault();
                this.FiberNumberValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("FiberType", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TestPortTypes FiberTypeValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool FiberTypeValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TestPortTypes? FiberType {
            get {
                if ((this.FiberTypeValueSpecified == true)) {
                    return this.FiberTypeValue;
                }
                else {
                    return default(TestPortTypes?);
                }
            }
            set {
                this.FiberTypeValue = value.GetValueOrDefault();
                this.FiberTypeValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("TestInDirection", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TestInDirections TestInDirectionValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool TestInDirectionValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TestInDirections? TestInDirection {
            get {
                if ((this.TestInDirectionValueSpecified == true)) {
                    return this.TestInDirectionValue;
                }
                else {
                    return default(TestInDirections?);
                }
            }
            set {
                this.TestInDirectionValue = value.GetValueOrDefault();
                this.TestInDirectionValueSpecified = (value != null);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("CertificationFiberType", Namespace="")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CertificationFiberType : PowerThresholdFiberType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TestMethod", Namespace="")]
        public CertificationFiberTypeTestMethod TestMethod {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FiberTypeActual", Namespace="")]
        public CertificationFiberTypeFiberTypeActual FiberTypeActual {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LengthData", Namespace="")]
        public CertificationFiberTypeLengthData LengthData {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Marginal", Namespace="")]
        public CertificationFiberTypeMarginal Marginal {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MandrelData", Namespace="")]
        public CertificationFiberTypeMandrelData MandrelData {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SerializeID", Namespace="")]
        public ushort SerializeID {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("NumberOfConnections", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int NumberOfConnectionsValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool NumberOfConnectionsValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? NumberOfConnections {
            get {
                if ((this.NumberOfConnectionsValueSpecified == true)) {
                    return this.NumberOfConnectionsValue;
                }
                else {
                    return default(int?);
                }
            }
            set {
                this.NumberOfConnectionsValue = value.GetValueOrDefault();
                this.NumberOfConnectionsValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("NumberOfSplices", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int NumberOfSplicesValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool NumberOfSplicesValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? NumberOfSplices {
            get {
                if ((this.NumberOfSplicesValueSpecified == true)) {
                    return this.NumberOfSplicesValue;
                }
                else {
                    return default(int?);
                }
            }
            set {
                this.NumberOfSplicesValue = value.GetValueOrDefault();
                this.NumberOfSplicesValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Operator", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Operator {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Operator2", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Operator2 {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("FiberConnectorTypeOne", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FiberConnectorTypeOne {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("FiberConnectorTypeTwo", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string FiberConnectorTypeTwo {
            get;
            set;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("CertificationFiberTypeTestMethod", Namespace="", AnonymousType=true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CertificationFiberTypeTestMethod {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<CertificationFiberTypeTestMethodCord> _cord;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Cord", Namespace="")]
        public System.Collections.ObjectModel.Collection<CertificationFiberTypeTestMethodCord> Cord {
            get {
                return this._cord;
            }
            set {
                this._cord = value;
            }
        }
        
        public CertificationFiberTypeTestMethod() {
            this._cord = new System.Collections.ObjectModel.Collection<CertificationFiberTypeTestMethodCord>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Name", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Name {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Type", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TestMethodTypes TypeValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool TypeValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TestMethodTypes? Type {
            get {
                if ((this.TypeValueSpecified == true)) {
                    return this.TypeValue;
                }
                else {
                    return default(TestMethodTypes?);
                }
            }
            set {
                this.TypeValue = value.GetValueOrDefault();
                this.TypeValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("JumperType", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TestJumperTypes JumperTypeValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool JumperTypeValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TestJumperTypes? JumperType {
            get {
                if ((this.JumperTypeValueSpecified == true)) {
                    return this.JumperTypeValue;
                }
                else {
                    return default(TestJumperTypes?);
                }
            }
            set {
                this.JumperTypeValue = value.GetValueOrDefault();
                this.JumperTypeValueSpecified = (value != null);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("CertificationFiberTypeTestMethodCord", Namespace="", AnonymousType=true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CertificationFiberTypeTestMethodCord {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LengthData", Namespace="")]
        public CertificationFiberTypeTestMethodCordLengthData LengthData {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("CordType", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public CordTypes CordTypeValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool CordTypeValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public CordTypes? CordType {
            get {
                if ((this.CordTypeValueSpecified == true)) {
                    return this.CordTypeValue;
                }
                else {
                    return default(CordTypes?);
                }
            }
            set {
                this.CordTypeValue = value.GetValueOrDefault();
                this.CordTypeValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("FiberConnectorTypeOne", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public FiberConnectorTypes FiberConnectorTypeOneValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool FiberConnectorTypeOneValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FiberConnectorTypes? FiberConnectorTypeOne {
            get {
                if ((this.FiberConnectorTypeOneValueSpecified == true)) {
                    return this.FiberConnectorTypeOneValue;
                }
                else {
                    return default(FiberConnectorTypes?);
                }
            }
            set {
                this.FiberConnectorTypeOneValue = value.GetValueOrDefault();
                this.FiberConnectorTypeOneValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("FiberConnectorTypeTwo", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public FiberConnectorTypes FiberConnectorTypeTwoValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool FiberConnectorTypeTwoValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FiberConnectorTypes? FiberConnectorTypeTwo {
            get {
                if ((this.FiberConnectorTypeTwoValueSpecified == true)) {
                    return this.FiberConnectorTypeTwoValue;
                }
                else {
                    return default(FiberConnectorTypes?);
                }
            }
            set {
                this.FiberConnectorTypeTwoValue = value.GetValueOrDefault();
                this.FiberConnectorTypeTwoValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("FiberTypeActual", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public FiberTypeActual FiberTypeActualValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool FiberTypeActualValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FiberTypeActual? FiberTypeActual {
            get {
                if ((this.FiberTypeActualValueSpecified == true)) {
                    return this.FiberTypeActualValue;
                }
                else {
                    return default(FiberTypeActual?);
                }
            }
            set {
                this.FiberTypeActualValue = value.GetValueOrDefault();
                this.FiberTypeActualValueSpecified = (value != null);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("CertificationFiberTypeTestMethodCordLengthData", Namespace="")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CertificationFiberTypeTestMethodCordLengthData : MeasurementDataType {
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Units", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DistanceUnitTypes UnitsValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool UnitsValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DistanceUnitTypes? Units {
            get {
                if ((this.UnitsValueSpecified == true)) {
                    return this.UnitsValue;
                }
                else {
                    return default(DistanceUnitTypes?);
                }
            }
            set {
                this.UnitsValue = value.GetValueOrDefault();
                this.UnitsValueSpecified = (value != null);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("CertificationFiberTypeFiberTypeActual", Namespace="", AnonymousType=true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CertificationFiberTypeFiberTypeActual {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<CertificationFiberTypeFiberTypeActualWL> _wL;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("WL", Namespace="")]
        public System.Collections.ObjectModel.Collection<CertificationFiberTypeFiberTypeActualWL> WL {
            get {
                return this._wL;
            }
            set {
                this._wL = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WLSpecified {
            get {
                return (this.WL.Count != 0);
            }
        }
        
        public CertificationFiberTypeFiberTypeActual() {
            this._wL = new System.Collections.ObjectModel.Collection<CertificationFiberTypeFiberTypeActualWL>();
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Name", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Name {
            get;
            set;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Type", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public FiberTypeActual TypeValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool TypeValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FiberTypeActual? Type {
            get {
                if ((this.TypeValueSpecified == true)) {
                    return this.TypeValue;
                }
                else {
                    return default(FiberTypeActual?);
                }
            }
            set {
                this.TypeValue = value.GetValueOrDefault();
                this.TypeValueSpecified = (value != null);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("CertificationFiberTypeFiberTypeActualWL", Namespace="", AnonymousType=true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CertificationFiberTypeFiberTypeActualWL {
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("Name", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int NameValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool NameValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int? Name {
            get {
                if ((this.NameValueSpecified == true)) {
                    return this.NameValue;
                }
                else {
                    return default(int?);
                }
            }
            set {
                this.NameValue = value.GetValueOrDefault();
                this.NameValueSpecified = (value != null);
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("GIRValue", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public float GIRValueValue {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool GIRValueValueSpecified {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public float? GIRValue {
            get {
                if ((this.GIRValueValueSpecified == true)) {
                    return this.GIRValueValue;
                }
                else {
                    return default(float?);
                }
            }
            set {
                this.GIRValueValue = value.GetValueOrDefault();
                this.GIRValueValueSpecified = (value != null);
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("CertificationFiberTypeLengthData", Namespace="")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CertificationFiberTypeLengthData : LengthDataType {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("CertificationFiberTypeMarginal", Namespace="")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CertificationFiberTypeMarginal : PowerValueDataType {
    }
}
