namespace AtdSerializer.Model {
  #pragma warning disable // Disable all warnings
  
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
  [System.Xml.Serialization.XmlTypeAttribute("RuleTypes", Namespace="")]
  public enum RuleTypes {
    
    None,
    
    TIA,
    
    ISO,
    
    EN,
    
    User,
    
    Application,
  }
  
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
  [System.Xml.Serialization.XmlTypeAttribute("StandardsTypes", Namespace="")]
  public enum StandardsTypes {
    
    Cabling,
    
    Application,
  }
  
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
  [System.Xml.Serialization.XmlTypeAttribute("TestDirections", Namespace="")]
  public enum TestDirections {
    
    AToZ,
    
    ZToA,
  }
  
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
  [System.Xml.Serialization.XmlTypeAttribute("TestInDirections", Namespace="")]
  public enum TestInDirections {
    
    OneWay,
    
    Both,
  }
  
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
  [System.Xml.Serialization.XmlTypeAttribute("TestJumperTypes", Namespace="")]
  public enum TestJumperTypes {
    
    None,
    
    OneJumper,
    
    OneJumperMpo,
    
    TwoJumper,
    
    ThreeJumper,
    
    ThreeJumperMpo,
    
    SelfReference,
  }
  
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
  [System.Xml.Serialization.XmlTypeAttribute("TestMethodTypes", Namespace="")]
  public enum TestMethodTypes {
    
    TIAPreferred,
    
    TIAAlternative,
    
    ISOPreferred,
    
    ISOAlternative,
    
    ENPreferred,
    
    ENAlternative,
  }
  
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
  [System.Xml.Serialization.XmlTypeAttribute("TestPortTypes", Namespace="")]
  public enum TestPortTypes {
    
    Multimode,
    
    Singlemode,
  }
  
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
  [System.Xml.Serialization.XmlTypeAttribute("ThresholdStates", Namespace="")]
  public enum ThresholdStates {
    
    Pass,
    
    Fail,
    
    Marginal,
    
    NotApplicable,
  }
  
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
  [System.Xml.Serialization.XmlTypeAttribute("UnitModes", Namespace="")]
  public enum UnitModes {
    
    Main,
    
    Remote,
  }
  
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
  [System.Xml.Serialization.XmlTypeAttribute("UseTypes", Namespace="")]
  public enum UseTypes {
    
    None,
    
    In,
    
    Out,
    
    InOut,
    
    Horiz,
    
    Back,
  }
  
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
  [System.Xml.Serialization.XmlTypeAttribute("VersionTypes", Namespace="")]
  public enum VersionTypes {
    
    Application,
    
    PowerFirmware,
    
    PowerInterface,
    
    OS,
    
    InstrumentInterface,
    
    InstrumentFirmware,
    
    InstrumentOther,
  }
  
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
  [System.Xml.Serialization.XmlTypeAttribute("WavlengthUnitTypes", Namespace="")]
  public enum WavlengthUnitTypes {
    
    [System.Xml.Serialization.XmlEnumAttribute("nm")]
    Nm,
  }
}
