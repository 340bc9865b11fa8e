namespace MELBETRA.PortableLibrary {
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.prilelix.com/WebServices/eBusiness/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.prilelix.com/WebServices/eBusiness/", IsNullable=false)]
    public class SearchResultList {
        
        private List<SearchResult> itemsField = new List<SearchResult>();
        
        [System.Xml.Serialization.XmlArrayItemAttribute("SearchResult", IsNullable=false)]
        public List<SearchResult> Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
}
