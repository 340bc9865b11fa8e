namespace MELBETRA.PortableLibrary {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.prilelix.com/WebServices/eBusiness/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.prilelix.com/WebServices/eBusiness/", IsNullable=false)]
    public class Dealership {
        
        private int idField = 0;
        
        private string nameField = string.Empty;
        
        private string addressField = string.Empty;
        
        private string phoneField = string.Empty;
        
        private double latitudeField = 0;
        
        private double longitudeField = 0;
        
        public int ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        public string Phone {
            get {
                return this.phoneField;
            }
            set {
                this.phoneField = value;
            }
        }
        
        public double Latitude {
            get {
                return this.latitudeField;
            }
            set {
                this.latitudeField = value;
            }
        }
        
        public double Longitude {
            get {
                return this.longitudeField;
            }
            set {
                this.longitudeField = value;
            }
        }
    }
}
