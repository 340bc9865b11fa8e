namespace MELBETRA.PortableLibrary
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.warrantyservices.example/WebServices/Dashboard/")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.warrantyservices.example/WebServices/Dashboard/", IsNullable=false)]
	public class ClaimQuickFacts
	{
		private int claimCountTodayField = 0;

		private int claimCountMTDField = 0;

		private int claimCountYTDField = 0;

		private int claimCountITDField = 0;

		private decimal claimDollarsTodayField = default(decimal);

		private decimal claimDollarsMTDField = default(decimal);

		private decimal claimDollarsYTDField = default(decimal);

		private decimal claimDollarsITDField = default(decimal);

		public int ClaimCountToday
		{
			get
			{
				return this.claimCountTodayField;
			}
			set
			{
				this.claimCountTodayField = value;
			}
		}

		public int ClaimCountMTD
		{
			get
			{
				return this.claimCountMTDField;
			}
			set
			{
				this.claimCountMTDField = value;
			}
		}

		public int ClaimCountYTD
		{
			get
			{
				return this.claimCountYTDField;
			}
			set
			{
				this.claimCountYTDField = value;
			}
		}

		public int ClaimCountITD
		{
			get
			{
				return this.claimCountITDField;
			}
			set
			{
				this.claimCountITDField = value;
			}
		}

		public decimal ClaimDollarsToday
		{
			get
			{
				return this.claimDollarsTodayField;
			}
			set
			{
				this.claimDollarsTodayField = value;
			}
		}

		public decimal ClaimDollarsMTD
		{
			get
			{
				return this.claimDollarsMTDField;
			}
			set
			{
				this.claimDollarsMTDField = value;
			}
		}

		public decimal ClaimDollarsYTD
		{
			get
			{
				return this.claimDollarsYTDField;
			}
			set
			{
				this.claimDollarsYTDField = value;
			}
		}

		public decimal ClaimDollarsITD
		{
			get
			{
				return this.claimDollarsITDField;
			}
			set
			{
				this.claimDollarsITDField = value;
			}
		}
	}
}
