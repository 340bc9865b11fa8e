namespace MELBETRA.PortableLibrary {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class DistanceMatrixResponse {
        
        private string statusField;
        
        private string origin_addressField;
        
        private string destination_addressField;
        
        private DistanceMatrixResponseRow[] rowField;
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public string origin_address {
            get {
                return this.origin_addressField;
            }
            set {
                this.origin_addressField = value;
            }
        }
        
        public string destination_address {
            get {
                return this.destination_addressField;
            }
            set {
                this.destination_addressField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("row")]
        public DistanceMatrixResponseRow[] row {
            get {
                return this.rowField;
            }
            set {
                this.rowField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DistanceMatrixResponseRow {
        
        private DistanceMatrixResponseRowElement[] elementField;
        
        [System.Xml.Serialization.XmlElementAttribute("element")]
        public DistanceMatrixResponseRowElement[] element {
            get {
                return this.elementField;
            }
            set {
                this.elementField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DistanceMatrixResponseRowElement {
        
        private string statusField;
        
        private DistanceMatrixResponseRowElementValue durationField;
        
        private DistanceMatrixResponseRowElementValue distanceField;
        
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public DistanceMatrixResponseRowElementValue duration {
            get {
                return this.durationField;
            }
            set {
                this.durationField = value;
            }
        }
        
        public DistanceMatrixResponseRowElementValue distance {
            get {
                return this.distanceField;
            }
            set {
                this.distanceField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DistanceMatrixResponseRowElementValue {
        
        private long valueField;
        
        private string textField;
        
        public long value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        public string text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
    }
}
