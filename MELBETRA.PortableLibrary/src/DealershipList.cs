namespace MELBETRA.PortableLibrary {
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.prilelix.com/WebServices/eBusiness/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.prilelix.com/WebServices/eBusiness/", IsNullable=false)]
    public class DealershipList {
        
        private List<Dealership> itemsField = new List<Dealership>();
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Dealership", IsNullable=false)]
        public List<Dealership> Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
}
