namespace MELBETRA.PortableLibrary
{
	using System;
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.warrantyservices.example/WebServices/eBusiness/")]
	public class Note
	{
		private int idField = 0;

		private System.DateTime dateOpenedField = DateTime.MinValue;

		private string openedByField = string.Empty;

		private System.DateTime dateModifiedField = DateTime.MinValue;

		private string modifiedByField = string.Empty;

		private string textField = string.Empty;

		private string noteTypeField = string.Empty;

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

		public System.DateTime DateOpened
		{
			get
			{
				return this.dateOpenedField;
			}
			set
			{
				this.dateOpenedField = value;
			}
		}

		public string OpenedBy
		{
			get
			{
				return this.openedByField;
			}
			set
			{
				this.openedByField = value;
			}
		}

		public System.DateTime DateModified
		{
			get
			{
				return this.dateModifiedField;
			}
			set
			{
				this.dateModifiedField = value;
			}
		}

		public string ModifiedBy
		{
			get
			{
				return this.modifiedByField;
			}
			set
			{
				this.modifiedByField = value;
			}
		}

		public string Text
		{
			get
			{
				return this.textField;
			}
			set
			{
				this.textField = value;
			}
		}

		public string NoteType
		{
			get
			{
				return this.noteTypeField;
			}
			set
			{
				this.noteTypeField = value;
			}
		}
	}
}
