namespace MELBETRA.PortableLibrary
{
	using System.Xml.Serialization;

	public static class TopDealers
	{
		[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
		[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
		public class NewDataSet
		{
			private NewDataSetTable1[] table1Field;

			[System.Xml.Serialization.XmlElementAttribute("Table1")]
			public NewDataSetTable1[] Table1
			{
				get
				{
					return this.table1Field;
				}
				set
				{
					this.table1Field = value;
				}
			}
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
		public class NewDataSetTable1
		{
			private string storeNameField = string.Empty;

			private int subTotalField = 0;

			public string StoreName
			{
				get
				{
					return this.storeNameField;
				}
				set
				{
					this.storeNameField = value;
				}
			}

			public int SubTotal
			{
				get
				{
					return this.subTotalField;
				}
				set
				{
					this.subTotalField = value;
				}
			}
		}
	}
}
