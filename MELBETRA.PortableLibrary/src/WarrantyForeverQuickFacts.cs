namespace MELBETRA.PortableLibrary
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.warrantyservices.example/WebServices/Dashboard/")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.warrantyservices.example/WebServices/Dashboard/", IsNullable=false)]
	public class WarrantyForeverQuickFacts
	{
		private int preauthCallsTakenMTDField = 0;

		private int preauthCallsConvertedMTDField = 0;

		private int generalQuestionCallsMTDField = 0;

		private int preauthCallsTakenYTDField = 0;

		private int preauthCallsConvertedYTDField = 0;

		private int generalQuestionCallsYTDField = 0;

		private int preauthCallsTakenITDField = 0;

		private int preauthCallsConvertedITDField = 0;

		private int generalQuestionCallsITDField = 0;

		private int totalActiveContractsField = 0;

		public int PreauthCallsTakenMTD
		{
			get
			{
				return this.preauthCallsTakenMTDField;
			}
			set
			{
				this.preauthCallsTakenMTDField = value;
			}
		}

		public int PreauthCallsConvertedMTD
		{
			get
			{
				return this.preauthCallsConvertedMTDField;
			}
			set
			{
				this.preauthCallsConvertedMTDField = value;
			}
		}

		public int GeneralQuestionCallsMTD
		{
			get
			{
				return this.generalQuestionCallsMTDField;
			}
			set
			{
				this.generalQuestionCallsMTDField = value;
			}
		}

		public int PreauthCallsTakenYTD
		{
			get
			{
				return this.preauthCallsTakenYTDField;
			}
			set
			{
				this.preauthCallsTakenYTDField = value;
			}
		}

		public int PreauthCallsConvertedYTD
		{
			get
			{
				return this.preauthCallsConvertedYTDField;
			}
			set
			{
				this.preauthCallsConvertedYTDField = value;
			}
		}

		public int GeneralQuestionCallsYTD
		{
			get
			{
				return this.generalQuestionCallsYTDField;
			}
			set
			{
				this.generalQuestionCallsYTDField = value;
			}
		}

		public int PreauthCallsTakenITD
		{
			get
			{
				return this.preauthCallsTakenITDField;
			}
			set
			{
				this.preauthCallsTakenITDField = value;
			}
		}

		public int PreauthCallsConvertedITD
		{
			get
			{
				return this.preauthCallsConvertedITDField;
			}
			set
			{
				this.preauthCallsConvertedITDField = value;
			}
		}

		public int GeneralQuestionCallsITD
		{
			get
			{
				return this.generalQuestionCallsITDField;
			}
			set
			{
				this.generalQuestionCallsITDField = value;
			}
		}

		public int TotalActiveContracts
		{
			get
			{
				return this.totalActiveContractsField;
			}
			set
			{
				this.totalActiveContractsField = value;
			}
		}
	}
}
