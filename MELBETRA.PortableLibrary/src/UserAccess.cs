namespace MELBETRA.PortableLibrary
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.warrantyservices.example/WebServices/eBusiness/")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.warrantyservices.example/WebServices/eBusiness/", IsNullable=false)]
	public class UserAccess
	{
		private bool mobileLoginAccessField = false;

		private bool dashboardAccessField = false;

		private bool warrantyForeverAccessField = false;

		private bool ppmDesktopAccessField = false;

		private bool claimsDesktopAccessField = false;

		private bool attachmentUploadAccessField = false;

		private bool validAppVersionField = false;

		private bool verificationCodeSentField = false;

		private string verificationCodeField = string.Empty;

		private string registrationStatusField = string.Empty;

		private int registrationIDField = 0;

		private int loginIDField = 0;

		private int uploadIDField = 0;

		private Profile profileField = new Profile();

		public bool MobileLoginAccess
		{
			get
			{
				return this.mobileLoginAccessField;
			}
			set
			{
				this.mobileLoginAccessField = value;
			}
		}

		public bool DashboardAccess
		{
			get
			{
				return this.dashboardAccessField;
			}
			set
			{
				this.dashboardAccessField = value;
			}
		}

		public bool WarrantyForeverAccess
		{
			get
			{
				return this.warrantyForeverAccessField;
			}
			set
			{
				this.warrantyForeverAccessField = value;
			}
		}

		public bool PPMDesktopAccess
		{
			get
			{
				return this.ppmDesktopAccessField;
			}
			set
			{
				this.ppmDesktopAccessField = value;
			}
		}

		public bool ClaimsDesktopAccess
		{
			get
			{
				return this.claimsDesktopAccessField;
			}
			set
			{
				this.claimsDesktopAccessField = value;
			}
		}

		public bool AttachmentUploadAccess
		{
			get
			{
				return this.attachmentUploadAccessField;
			}
			set
			{
				this.attachmentUploadAccessField = value;
			}
		}

		public bool ValidAppVersion
		{
			get
			{
				return this.validAppVersionField;
			}
			set
			{
				this.validAppVersionField = value;
			}
		}

		public bool VerificationCodeSent
		{
			get
			{
				return this.verificationCodeSentField;
			}
			set
			{
				this.verificationCodeSentField = value;
			}
		}

		public string VerificationCode
		{
			get
			{
				return this.verificationCodeField;
			}
			set
			{
				this.verificationCodeField = value;
			}
		}

		public string RegistrationStatus
		{
			get
			{
				return this.registrationStatusField;
			}
			set
			{
				this.registrationStatusField = value;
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

		public int LoginID
		{
			get
			{
				return this.loginIDField;
			}
			set
			{
				this.loginIDField = value;
			}
		}

		public int UploadID
		{
			get
			{
				return this.uploadIDField;
			}
			set
			{
				this.uploadIDField = value;
			}
		}

		public Profile Profile
		{
			get
			{
				return this.profileField;
			}
			set
			{
				this.profileField = value;
			}
		}
	}
}
