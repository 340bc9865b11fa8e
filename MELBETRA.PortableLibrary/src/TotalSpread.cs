namespace MELBETRA.PortableLibrary {
    using System.Xml.Serialization;

    public static class TotalSpread {

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
        [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
        public class NewDataSet {
            
            private NewDataSetTable1[] table1Field;
            
            [System.Xml.Serialization.XmlElementAttribute("Table1")]
            public NewDataSetTable1[] Table1 {
                get {
                    return this.table1Field;
                }
                set {
                    this.table1Field = value;
                }
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
        public class NewDataSetTable1 {
            
            private string productGroupField = string.Empty;
            
            private int subTotalField = 0;
            
            public string ProductGroup {
                get {
                    return this.productGroupField;
                }
                set {
                    this.productGroupField = value;
                }
            }
            
            public int SubTotal {
                get {
                    return this.subTotalField;
                }
                set {
                    this.subTotalField = value;
                }
            }
        }
    }
}
