namespace MELBETRA.PortableLibrary
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.warrantyservices.example/WebServices/Dashboard/")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.warrantyservices.example/WebServices/Dashboard/", IsNullable=false)]
	public class ContractQuickFacts
	{
		private int contractCountTodayField = 0;

		private int contractCountMTDField = 0;

		private int contractCountYTDField = 0;

		private int contractCountITDField = 0;

		public int ContractCountToday
		{
			get
			{
				return this.contractCountTodayField;
			}
			set
			{
				this.contractCountTodayField = value;
			}
		}

		public int ContractCountMTD
		{
			get
			{
				return this.contractCountMTDField;
			}
			set
			{
				this.contractCountMTDField = value;
			}
		}

		public int ContractCountYTD
		{
			get
			{
				return this.contractCountYTDField;
			}
			set
			{
				this.contractCountYTDField = value;
			}
		}

		public int ContractCountITD
		{
			get
			{
				return this.contractCountITDField;
			}
			set
			{
				this.contractCountITDField = value;
			}
		}
	}
}
