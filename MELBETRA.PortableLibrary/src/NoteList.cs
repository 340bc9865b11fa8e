namespace MELBETRA.PortableLibrary
{
	using System.Xml.Serialization;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.warrantyservices.example/WebServices/eBusiness/")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.warrantyservices.example/WebServices/eBusiness/", IsNullable=false)]
	public class NoteList
	{
		private System.Collections.Generic.List<Note> itemsField = new System.Collections.Generic.List<Note>();

		[System.Xml.Serialization.XmlArrayItemAttribute("Note", IsNullable=false)]
		public System.Collections.Generic.List<Note> Items
		{
			get
			{
				return this.itemsField;
			}
			set
			{
				this.itemsField = value;
			}
		}
	}
}
