namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    public enum CalculationTypes {

        None,

        Calc_201501,

        Calc_201711,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    public enum CategoryTypes {

        None,

        TIA,

        ISO,

        EN,

        User,

        Ethernet,

        FibreChannel,

        FDDIPMD,

        Other,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    public enum CordTypes {

        Launch,

        Receive,

        Calibration,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    public enum DistanceUnitTypes {

        Kilometers,

        Miles,

        Kilofeet,

        Meters,

        Millimeters,

        Feet,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    public enum FiberConnectorTypes {

        SC,

        FC,

        ST,

        LC,

        Other,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    public enum FiberTypeActual {

        None,

        OS1,

        OS2,

        SMUser,

        [System.Xml.Serialization.XmlEnumAttribute("OM1_62_5_125um")]
        OM1_62_5_125Um,

        [System.Xml.Serialization.XmlEnumAttribute("OM1_50_125um")]
        OM1_50_125Um,

        [System.Xml.Serialization.XmlEnumAttribute("OM2_62_5_125um")]
        OM2_62_5_125Um,

        [System.Xml.Serialization.XmlEnumAttribute("OM2_50_125um")]
        OM2_50_125Um,

        [System.Xml.Serialization.XmlEnumAttribute("OM3_LaserOptimized_50_125um")]
        OM3_LaserOptimized_50_125Um,

        [System.Xml.Serialization.XmlEnumAttribute("OM4_LaserOptimized_50_125um")]
        OM4_LaserOptimized_50_125Um,

        MMUser,

        [System.Xml.Serialization.XmlEnumAttribute("MMUser50_125um")]
        MMUser50_125Um,

        [System.Xml.Serialization.XmlEnumAttribute("MMUser62_5_125um")]
        MMUser62_5_125Um,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    public enum FileModificationTypes {

        Created,

        Modified,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    public enum LengthThreshTypes {

        None,

        Rule,

        Application,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    public enum ModelTypes {

        None,

        OPM5,

        OLTS5,

        T410,

        T420,

        M200,

        M650,

        M700,

        M710,

        C840,

        C850,

        OFL250,

        OFL280,
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    public enum PowerUnits {
        
        [System.Xml.Serialization.XmlEnumAttribute("dB")]
        DB,
        
        [System.Xml.Serialization.XmlEnumAttribute("dBm")]
        DBm,
        
        W,
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    public enum RuleLossTypes {

        None,

        TotalLoss,

        FiberLoss,
    }
}
