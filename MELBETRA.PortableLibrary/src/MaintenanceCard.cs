namespace MELBETRA.PortableLibrary {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.prilelix.com/WebServices/eBusiness/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.prilelix.com/WebServices/eBusiness/", IsNullable=false)]
    public class MaintenanceCard {
        
        private MaintenanceCardData dataField = new MaintenanceCardData();
        
        private MaintenanceCardColor colorField = new MaintenanceCardColor();
        
        public MaintenanceCardData Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
        
        public MaintenanceCardColor Color {
            get {
                return this.colorField;
            }
            set {
                this.colorField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.prilelix.com/WebServices/eBusiness/")]
    public class MaintenanceCardData {
        
        private string highResolutionField = string.Empty;
        
        public string HighResolution {
            get {
                return this.highResolutionField;
            }
            set {
                this.highResolutionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.prilelix.com/WebServices/eBusiness/")]
    public class MaintenanceCardColor {
        
        private int primaryField = 0;
        
        public int Primary {
            get {
                return this.primaryField;
            }
            set {
                this.primaryField = value;
            }
        }
    }
}
