/*
 * Builds or edits an XML filter document that has one classes/class/properties chain, and turns it
 * back into text. The constructor either parses an existing filter or starts a new one whose class
 * is named TMPD. UpdateFiled adds, overwrites or removes one property element per field name.
 * GetResult serializes the current state with an XML declaration prepended.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.IO;

namespace WSModule.Extenders
{
    public class XmlFilterCreator
    {
        private XDocument xDoc;
        public XmlFilterCreator(string oldFilter)
        {
            if (!string.IsNullOrEmpty(oldFilter))
                xDoc = XDocument.Load(new StringReader(oldFilter));
            else
            {
                xDoc = new XDocument(
                        new XElement("classes",
                            new XElement("class",
                                new XAttribute("classname", "TMPD"),
                                new XAttribute("name", "TMPD"),
                                new XElement("properties"))));
            }
        }

        public void UpdateFiled(string fieldName, object fieldValue)
        {
            string type = "";
            // A value counts as unset, so its property is removed or never added, when it is an
            // empty string, the int -1 or the double 0. A value of any other type also counts as
            // unset, with an empty type name.
            bool deleteNode = true;
            if (fieldValue.GetType().FullName == typeof(string).FullName)
            {
                type = "String";
                if (!string.IsNullOrEmpty((string)fieldValue)) deleteNode = false;
            }
            else if (fieldValue.GetType().FullName == typeof(int).FullName)
            {
                type = "Integer";
                if ((int)fieldValue != -1) deleteNode = false;
            }
            else if (fieldValue.GetType().FullName == typeof(double).FullName)
            {
                type = "Double";
                if ((double)fieldValue != 0) deleteNode = false;
            }

            var properties = xDoc.Element("classes").Element("class").Element("properties");
            // Only the first property with this name is touched; any later duplicates stay as they
            // are.
            var propXml = properties.Elements("property").Where(w => w.Attribute("name").Value == fieldName).FirstOrDefault();

            if (propXml == null)
            {
                if (deleteNode)
                    return;
                else
                {
                    propXml = new XElement("property");
                    propXml.Add(new XAttribute("name", fieldName), new XAttribute("type", type));

                    properties.Add(propXml);
                }
            }


            // An existing property keeps its original type attribute and only its text changes;
            // for example, the int 7 is stored as "7".
            if (deleteNode)
                propXml.Remove();
            else
                propXml.Value = fieldValue.ToString();
        }


        public string GetResult()
        {
            // XDocument.ToString leaves out the declaration, so it is prepended by hand.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xDoc.ToString(SaveOptions.DisableFormatting);
        }
    }
}
