namespace MELBETRA.PortableLibrary
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.warrantyservices.example/WebServices/Dashboard/")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.warrantyservices.example/WebServices/Dashboard/", IsNullable=false)]
	public class WarrantyForeverQuickFactsRev2
	{
		private int firstTimePreauthCallsTakenMTDField = 0;

		private int firstTimePreauthCallsConvertedMTDField = 0;

		private decimal firstTimePreauthCallsPercentageConvertedMTDField = default(decimal);

		private int previousCallerPreauthCallsTakenMTDField = 0;

		private int previousCallerPreauthCallsConvertedMTDField = 0;

		private decimal previousCallerPreauthCallsPercentageConvertedMTDField = default(decimal);

		private int generalQuestionCallsMTDField = 0;

		private int firstTimePreauthCallsTakenYTDField = 0;

		private int firstTimePreauthCallsConvertedYTDField = 0;

		private decimal firstTimePreauthCallsPercentageConvertedYTDField = default(decimal);

		private int previousCallerPreauthCallsTakenYTDField = 0;

		private int previousCallerPreauthCallsConvertedYTDField = 0;

		private decimal previousCallerPreauthCallsPercentageConvertedYTDField = default(decimal);

		private int generalQuestionCallsYTDField = 0;

		private int firstTimePreauthCallsTakenITDField = 0;

		private int firstTimePreauthCallsConvertedITDField = 0;

		private decimal firstTimePreauthCallsPercentageConvertedITDField = default(decimal);

		private int previousCallerPreauthCallsTakenITDField = 0;

		private int previousCallerPreauthCallsConvertedITDField = 0;

		private decimal previousCallerPreauthCallsPercentageConvertedITDField = default(decimal);

		private int generalQuestionCallsITDField = 0;

		private int totalActiveContractsField = 0;

		public int FirstTimePreauthCallsTakenMTD
		{
			get
			{
				return this.firstTimePreauthCallsTakenMTDField;
			}
			set
			{
				this.firstTimePreauthCallsTakenMTDField = value;
			}
		}

		public int FirstTimePreauthCallsConvertedMTD
		{
			get
			{
				return this.firstTimePreauthCallsConvertedMTDField;
			}
			set
			{
				this.firstTimePreauthCallsConvertedMTDField = value;
			}
		}

		public decimal FirstTimePreauthCallsPercentageConvertedMTD
		{
			get
			{
				return this.firstTimePreauthCallsPercentageConvertedMTDField;
			}
			set
			{
				this.firstTimePreauthCallsPercentageConvertedMTDField = value;
			}
		}

		public int PreviousCallerPreauthCallsTakenMTD
		{
			get
			{
				return this.previousCallerPreauthCallsTakenMTDField;
			}
			set
			{
				this.previousCallerPreauthCallsTakenMTDField = value;
			}
		}

		public int PreviousCallerPreauthCallsConvertedMTD
		{
			get
			{
				return this.previousCallerPreauthCallsConvertedMTDField;
			}
			set
			{
				this.previousCallerPreauthCallsConvertedMTDField = value;
			}
		}

		public decimal PreviousCallerPreauthCallsPercentageConvertedMTD
		{
			get
			{
				return this.previousCallerPreauthCallsPercentageConvertedMTDField;
			}
			set
			{
				this.previousCallerPreauthCallsPercentageConvertedMTDField = value;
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

		public int FirstTimePreauthCallsTakenYTD
		{
			get
			{
				return this.firstTimePreauthCallsTakenYTDField;
			}
			set
			{
				this.firstTimePreauthCallsTakenYTDField = value;
			}
		}

		public int FirstTimePreauthCallsConvertedYTD
		{
			get
			{
				return this.firstTimePreauthCallsConvertedYTDField;
			}
			set
			{
				this.firstTimePreauthCallsConvertedYTDField = value;
			}
		}

		public decimal FirstTimePreauthCallsPercentageConvertedYTD
		{
			get
			{
				return this.firstTimePreauthCallsPercentageConvertedYTDField;
			}
			set
			{
				this.firstTimePreauthCallsPercentageConvertedYTDField = value;
			}
		}

		public int PreviousCallerPreauthCallsTakenYTD
		{
			get
			{
				return this.previousCallerPreauthCallsTakenYTDField;
			}
			set
			{
				this.previousCallerPreauthCallsTakenYTDField = value;
			}
		}

		public int PreviousCallerPreauthCallsConvertedYTD
		{
			get
			{
				return this.previousCallerPreauthCallsConvertedYTDField;
			}
			set
			{
				this.previousCallerPreauthCallsConvertedYTDField = value;
			}
		}

		public decimal PreviousCallerPreauthCallsPercentageConvertedYTD
		{
			get
			{
				return this.previousCallerPreauthCallsPercentageConvertedYTDField;
			}
			set
			{
				this.previousCallerPreauthCallsPercentageConvertedYTDField = value;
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

		public int FirstTimePreauthCallsTakenITD
		{
			get
			{
				return this.firstTimePreauthCallsTakenITDField;
			}
			set
			{
				this.firstTimePreauthCallsTakenITDField = value;
			}
		}

		public int FirstTimePreauthCallsConvertedITD
		{
			get
			{
				return this.firstTimePreauthCallsConvertedITDField;
			}
			set
			{
				this.firstTimePreauthCallsConvertedITDField = value;
			}
		}

		public decimal FirstTimePreauthCallsPercentageConvertedITD
		{
			get
			{
				return this.firstTimePreauthCallsPercentageConvertedITDField;
			}
			set
			{
				this.firstTimePreauthCallsPercentageConvertedITDField = value;
			}
		}

		public int PreviousCallerPreauthCallsTakenITD
		{
			get
			{
				return this.previousCallerPreauthCallsTakenITDField;
			}
			set
			{
				this.previousCallerPreauthCallsTakenITDField = value;
			}
		}

		public int PreviousCallerPreauthCallsConvertedITD
		{
			get
			{
				return this.previousCallerPreauthCallsConvertedITDField;
			}
			set
			{
				this.previousCallerPreauthCallsConvertedITDField = value;
			}
		}

		public decimal PreviousCallerPreauthCallsPercentageConvertedITD
		{
			get
			{
				return this.previousCallerPreauthCallsPercentageConvertedITDField;
			}
			set
			{
				this.previousCallerPreauthCallsPercentageConvertedITDField = value;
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
