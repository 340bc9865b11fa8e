namespace MELBETRA.PortableLibrary
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.warrantyservices.example/WebServices/eBusiness/")]
	public class Customer
	{
		private int idField = 0;

		private string fullNameField = string.Empty;

		private string address1Field = string.Empty;

		private string address2Field = string.Empty;

		private string cityField = string.Empty;

		private string stateField = string.Empty;

		private string zipField = string.Empty;

		private string primaryPhoneField = string.Empty;

		private string secondaryPhoneField = string.Empty;

		private string emailAddressField = string.Empty;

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

		public string FullName
		{
			get
			{
				return this.fullNameField;
			}
			set
			{
				this.fullNameField = value;
			}
		}

		public string Address1
		{
			get
			{
				return this.address1Field;
			}
			set
			{
				this.address1Field = value;
			}
		}

		public string Address2
		{
			get
			{
				return this.address2Field;
			}
			set
			{
				this.address2Field = value;
			}
		}

		public string City
		{
			get
			{
				return this.cityField;
			}
			set
			{
				this.cityField = value;
			}
		}

		public string State
		{
			get
			{
				return this.stateField;
			}
			set
			{
				this.stateField = value;
			}
		}

		public string Zip
		{
			get
			{
				return this.zipField;
			}
			set
			{
				this.zipField = value;
			}
		}

		public string PrimaryPhone
		{
			get
			{
				return this.primaryPhoneField;
			}
			set
			{
				this.primaryPhoneField = value;
			}
		}

		public string SecondaryPhone
		{
			get
			{
				return this.secondaryPhoneField;
			}
			set
			{
				this.secondaryPhoneField = value;
			}
		}

		public string EmailAddress
		{
			get
			{
				return this.emailAddressField;
			}
			set
			{
				this.emailAddressField = value;
			}
		}
	}
}
