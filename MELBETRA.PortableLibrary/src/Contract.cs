namespace MELBETRA.PortableLibrary
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.warrantyservices.example/WebServices/eBusiness/")]
	public class Contract
	{
		private int idField = 0;

		private string legacyCodeField = string.Empty;

		private string agreementNumberField = string.Empty;

		private string contractStatusField = string.Empty;

		private string vehicleVinField = string.Empty;

		private string vehicleYearField = string.Empty;

		private string vehicleMakeField = string.Empty;

		private string vehicleModelField = string.Empty;

		private int vehicleOdometerField = 0;

		private string expirationOdometerField = string.Empty;

		private string agreementDateField = string.Empty;

		private string inServiceDateField = string.Empty;

		private string expirationDateField = string.Empty;

		private string planTermField = string.Empty;

		private string planMileageField = string.Empty;

		private int productIDField = 0;

		private string planTypeField = string.Empty;

		private string productNameField = string.Empty;

		private string productFamilyField = string.Empty;

		private string productFamilyPublicNameField = string.Empty;

		private string productGroupField = string.Empty;

		private string productTypeField = string.Empty;

		private string deductibleField = string.Empty;

		private int formIDField = 0;

		private string formNumberField = string.Empty;

		private int mfgTermField = 0;

		private int mfgMilesField = 0;

		private int dealerIDField = 0;

		private string dealerNameField = string.Empty;

		private string dealerAddressField = string.Empty;

		private string dealerCityField = string.Empty;

		private string dealerStateField = string.Empty;

		private string dealerZipCodeField = string.Empty;

		private string dealerPhoneField = string.Empty;

		private bool isRegistrationField = false;

		private string srpCardNumberField = string.Empty;

		private int scheduleIDField = 0;

		private int registrationIDField = 0;

		private bool isDealerProgramField = false;

		private bool isNoCardIssuedField = false;

		private string appDescriptionField = string.Empty;

		public int ID
		{
			get
			{
				return this.idField;
			}
			set
			{
				this.idField = value;
			}
		}

		public string LegacyCode
		{
			get
			{
				return this.legacyCodeField;
			}
			set
			{
				this.legacyCodeField = value;
			}
		}

		public string AgreementNumber
		{
			get
			{
				return this.agreementNumberField;
			}
			set
			{
				this.agreementNumberField = value;
			}
		}

		public string ContractStatus
		{
			get
			{
				return this.contractStatusField;
			}
			set
			{
				this.contractStatusField = value;
			}
		}

		public string VehicleVin
		{
			get
			{
				return this.vehicleVinField;
			}
			set
			{
				this.vehicleVinField = value;
			}
		}

		public string VehicleYear
		{
			get
			{
				return this.vehicleYearField;
			}
			set
			{
				this.vehicleYearField = value;
			}
		}

		public string VehicleMake
		{
			get
			{
				return this.vehicleMakeField;
			}
			set
			{
				this.vehicleMakeField = value;
			}
		}

		public string VehicleModel
		{
			get
			{
				return this.vehicleModelField;
			}
			set
			{
				this.vehicleModelField = value;
			}
		}

		public int VehicleOdometer
		{
			get
			{
				return this.vehicleOdometerField;
			}
			set
			{
				this.vehicleOdometerField = value;
			}
		}

		public string ExpirationOdometer
		{
			get
			{
				return this.expirationOdometerField;
			}
			set
			{
				this.expirationOdometerField = value;
			}
		}

		public string AgreementDate
		{
			get
			{
				return this.agreementDateField;
			}
			set
			{
				this.agreementDateField = value;
			}
		}

		public string InServiceDate
		{
			get
			{
				return this.inServiceDateField;
			}
			set
			{
				this.inServiceDateField = value;
			}
		}

		public string ExpirationDate
		{
			get
			{
				return this.expirationDateField;
			}
			set
			{
				this.expirationDateField = value;
			}
		}

		public string PlanTerm
		{
			get
			{
				return this.planTermField;
			}
			set
			{
				this.planTermField = value;
			}
		}

		public string PlanMileage
		{
			get
			{
				return this.planMileageField;
			}
			set
			{
				this.planMileageField = value;
			}
		}

		public int ProductID
		{
			get
			{
				return this.productIDField;
			}
			set
			{
				this.productIDField = value;
			}
		}

		public string PlanType
		{
			get
			{
				return this.planTypeField;
			}
			set
			{
				this.planTypeField = value;
			}
		}

		public string ProductName
		{
			get
			{
				return this.productNameField;
			}
			set
			{
				this.productNameField = value;
			}
		}

		public string ProductFamily
		{
			get
			{
				return this.productFamilyField;
			}
			set
			{
				this.productFamilyField = value;
			}
		}

		public string ProductFamilyPublicName
		{
			get
			{
				return this.productFamilyPublicNameField;
			}
			set
			{
				this.productFamilyPublicNameField = value;
			}
		}

		public string ProductGroup
		{
			get
			{
				return this.productGroupField;
			}
			set
			{
				this.productGroupField = value;
			}
		}

		public string ProductType
		{
			get
			{
				return this.productTypeField;
			}
			set
			{
				this.productTypeField = value;
			}
		}

		public string Deductible
		{
			get
			{
				return this.deductibleField;
			}
			set
			{
				this.deductibleField = value;
			}
		}

		public int FormID
		{
			get
			{
				return this.formIDField;
			}
			set
			{
				this.formIDField = value;
			}
		}

		public string FormNumber
		{
			get
			{
				return this.formNumberField;
			}
			set
			{
				this.formNumberField = value;
			}
		}

		public int MFGTerm
		{
			get
			{
				return this.mfgTermField;
			}
			set
			{
				this.mfgTermField = value;
			}
		}

		public int MFGMiles
		{
			get
			{
				return this.mfgMilesField;
			}
			set
			{
				this.mfgMilesField = value;
			}
		}

		public int DealerID
		{
			get
			{
				return this.dealerIDField;
			}
			set
			{
				this.dealerIDField = value;
			}
		}

		public string DealerName
		{
			get
			{
				return this.dealerNameField;
			}
			set
			{
				this.dealerNameField = value;
			}
		}

		public string DealerAddress
		{
			get
			{
				return this.dealerAddressField;
			}
			set
			{
				this.dealerAddressField = value;
			}
		}

		public string DealerCity
		{
			get
			{
				return this.dealerCityField;
			}
			set
			{
				this.dealerCityField = value;
			}
		}

		public string DealerState
		{
			get
			{
				return this.dealerStateField;
			}
			set
			{
				this.dealerStateField = value;
			}
		}

		public string DealerZipCode
		{
			get
			{
				return this.dealerZipCodeField;
			}
			set
			{
				this.dealerZipCodeField = value;
			}
		}

		public string DealerPhone
		{
			get
			{
				return this.dealerPhoneField;
			}
			set
			{
				this.dealerPhoneField = value;
			}
		}

		public bool IsRegistration
		{
			get
			{
				return this.isRegistrationField;
			}
			set
			{
				this.isRegistrationField = value;
			}
		}

		public string SRPCardNumber
		{
			get
			{
				return this.srpCardNumberField;
			}
			set
			{
				this.srpCardNumberField = value;
			}
		}

		public int ScheduleID
		{
			get
			{
				return this.scheduleIDField;
			}
			set
			{
				this.scheduleIDField = value;
			}
		}

		public int RegistrationID
		{
			get
			{
				return this.registrationIDField;
			}
			set
			{
				this.registrationIDField = value;
			}
		}

		public bool IsDealerProgram
		{
			get
			{
				return this.isDealerProgramField;
			}
			set
			{
				this.isDealerProgramField = value;
			}
		}

		public bool IsNoCardIssued
		{
			get
			{
				return this.isNoCardIssuedField;
			}
			set
			{
				this.isNoCardIssuedField = value;
			}
		}

		public string AppDescription
		{
			get
			{
				return this.appDescriptionField;
			}
			set
			{
				this.appDescriptionField = value;
			}
		}
	}
}
