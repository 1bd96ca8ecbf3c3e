/*
 * Serializes a company's id and name as the XML attributes Id and Name through IXmlSerializable,
 * with no schema.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace BO
{
	public class BOCompany : IXmlSerializable
	{
		private int id;
		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		private string name;
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// int.Parse throws when the Id attribute is missing or not numeric, so such input
			// fails to load.
			Id = int.Parse(reader.GetAttribute("Id"));
			Name = reader.GetAttribute("Name");
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteAttributeString("Id", Id.ToString());
			writer.WriteAttributeString("Name", Name);
		}
	}
}
