namespace AtdSerializer.Model {
    using System.Xml.Serialization;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("ReportModels", Namespace="", AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.232.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ReportModels {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<ReportModelsModel> _model;
        
        [System.Xml.Serialization.XmlElementAttribute("Model", Namespace="")]
        public System.Collections.ObjectModel.Collection<ReportModelsModel> Model {
            get {
                return this._model;
            }
            set {
                this._model = value;
            }
        }

        public ReportModels() {
            this._model = new System.Collections.ObjectModel.Collection<ReportModelsModel>();
        }
    }
}
