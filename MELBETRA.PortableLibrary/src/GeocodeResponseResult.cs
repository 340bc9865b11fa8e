namespace MELBETRA.PortableLibrary {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class GeocodeResponseResult {
        
        private GeocodeResponseResultAddress_component[] address_componentField;
        
        private GeocodeResponseResultGeometry geometryField;
        
        [System.Xml.Serialization.XmlElementAttribute("address_component")]
        public GeocodeResponseResultAddress_component[] address_component {
            get {
                return this.address_componentField;
            }
            set {
                this.address_componentField = value;
            }
        }
        
        public GeocodeResponseResultGeometry geometry {
            get {
                return this.geometryField;
            }
            set {
                this.geometryField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class GeocodeResponseResultAddress_component {
        
        private string long_nameField;
        
        private string short_nameField;
        
        public string long_name {
            get {
                return this.long_nameField;
            }
            set {
                this.long_nameField = value;
            }
        }
        
        public string short_name {
            get {
                return this.short_nameField;
            }
            set {
                this.short_nameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class GeocodeResponseResultGeometry {
        
        private GeocodeResponseResultGeometryLocation locationField;
        
        public GeocodeResponseResultGeometryLocation location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
    }
}
