/*
 * Parses an XML settings string and turns the properties listed in it into a flat client filter
 * document. SetField records how each database field maps to a client name and a type, and
 * AddValue can append more property elements before GetClientXml runs. GetClientXml emits one val
 * element for each registered field, taking the value from the matching property or using a
 * default when there is none. Reading and appending both expect a classes/class/properties path,
 * and a missing element there throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Xml.Linq;

namespace WSModule.Extenders
{
    public class XmlFilterReader
    {
        private XDocument xDoc;
        private Dictionary<string, string> fieldsDic = new Dictionary<string, string>();
        private Dictionary<string, string> fieldsTypeDic = new Dictionary<string, string>();

        public XmlFilterReader(string settings)
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            // DTD processing is prohibited and no resolver is set, so the settings text cannot
            // pull in external definitions.
            xDoc = XDocument.Load(XmlReader.Create(new StringReader(settings), readerSettings));
        }

        /// <summary>
        /// Keys are database field names. Registering the same dbField twice makes Dictionary.Add
        /// throw.
        /// </summary>
        public void SetField(string dbField, string clientField, string type)
        {
            fieldsDic.Add(dbField, clientField);
            fieldsTypeDic.Add(dbField, type);
        }

        public void AddValue(string field, string type, string value)
        {
            XElement property = new XElement("property");
            property.Add(new XAttribute("name", field));
            property.Add(new XAttribute("type", type));
            property.Value = value;
            xDoc.Element("classes").Element("class").Element("properties").Add(property);
        }

        public string GetClientXml()
        {
            XDocument xDocClient = new XDocument();
            XElement xClientFilter = new XElement("filter");
            xDocClient.Add(xClientFilter);

            foreach (KeyValuePair<string, string> pair in fieldsDic)
            {
                // The first property whose name attribute equals the database field wins. A
                // property without a name attribute throws here.
                XElement prop = xDoc.Element("classes").Element("class").Element("properties").Elements("property").FirstOrDefault(f => f.Attribute("name").Value == pair.Key);
                if (prop != null)
                {
                    if (fieldsTypeDic[pair.Key] == "DateTime")
                    {
                        // The value is an OLE Automation day number. '.' is replaced with ','
                        // before parsing with the current culture, so "12.5" becomes "12,5", and
                        // this assumes a culture with a comma decimal separator. Only the date
                        // part is written.
                        var dt = DateTime.FromOADate(double.Parse(prop.Value.Replace('.', ',')));
                        xClientFilter.Add(new XElement("val", new XAttribute("clientName", pair.Value), new XAttribute("dbName", pair.Key), dt.ToString("yyyy-MM-dd")));
                    }
                    else
                    {
                        xClientFilter.Add(new XElement("val", new XAttribute("clientName", pair.Value), new XAttribute("dbName", pair.Key), prop.Value));
                    }
                }
                else
                {
                    // A missing property gives "-1" for Integer and Double fields and an empty
                    // string for any other type.
                    string value = "";
                    if (fieldsTypeDic[pair.Key] == "Integer" || fieldsTypeDic[pair.Key] == "Double")
                    {
                        value = "-1";
                    }
                    xClientFilter.Add(new XElement("val", new XAttribute("clientName", pair.Value), new XAttribute("dbName", pair.Key), value));
                }
            }

            return xDocClient.ToString();
        }
    }
}
