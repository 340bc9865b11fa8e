namespace MELBETRA.PortableLibrary {
    using System.Xml.Serialization;

    public static class RollingTrend {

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
            
            private string addMonthTextField = string.Empty;
            
            private int addMonthValueField = 0;
            
            private int addYearValueField = 0;
            
            private int monthTotalField = 0;
            
            public string AddMonthText {
                get {
                    return this.addMonthTextField;
                }
                set {
                    this.addMonthTextField = value;
                }
            }
            
            public int AddMonthValue {
                get {
                    return this.addMonthValueField;
                }
                set {
                    this.addMonthValueField = value;
                }
            }
            
            public int AddYearValue {
                get {
                    return this.addYearValueField;
                }
                set {
                    this.addYearValueField = value;
                }
            }
            
            public int MonthTotal {
                get {
                    return this.monthTotalField;
                }
                set {
                    this.monthTotalField = value;
                }
            }
        }
    }
}
