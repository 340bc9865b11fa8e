namespace MELBETRA.PortableLibrary
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.warrantyservices.example/WebServices/eBusiness/")]
	public class Profile
	{
		private string userNameField = string.Empty;

		private string userPasswordField = string.Empty;

		private string firstNameField = string.Empty;

		private string lastNameField = string.Empty;

		public string UserName
		{
			get
			{
				return this.userNameField;
			}
			set
			{
				this.userNameField = value;
			}
		}

		public string UserPassword
		{
			get
			{
				return this.userPasswordField;
			}
			set
			{
				this.userPasswordField = value;
			}
		}

		public string FirstName
		{
			get
			{
				return this.firstNameField;
			}
			set
			{
				this.firstNameField = value;
			}
		}

		public string LastName
		{
			get
			{
				return this.lastNameField;
			}
			set
			{
				this.lastNameField = value;
			}
		}
	}
}
