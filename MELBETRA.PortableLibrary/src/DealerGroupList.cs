namespace MELBETRA.PortableLibrary {
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.prilelix.com/WebServices/eBusiness/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.prilelix.com/WebServices/eBusiness/", IsNullable=false)]
    public class DealerGroupList {
        
        private List<DealerGroup> itemsField = new List<DealerGroup>();
        
        [System.Xml.Serialization.XmlArrayItemAttribute("DealerGroup", IsNullable=false)]
        public List<DealerGroup> Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
}
