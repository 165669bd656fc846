/*
 * Turns an address book contact into message XML and back, with an XSLT stylesheet doing the
 * mapping in both directions. TranslateToXML builds a small element from the contact's fields
 * (Company: ID and Name; Person: ID, Name and CompanyID) and runs it through the stylesheet.
 * TranslateToAB runs incoming message XML through a stylesheet, parses the result as one element,
 * and copies the attributes it finds onto the contact. Both directions share _Transform, and the
 * caller supplies the already loaded stylesheet.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Interop.ABBusinessLayer;

namespace ABToXMLTranslator
{
    //Translates an address book contact's fields to message XML by a stylesheet.
    public class TranslateToXML
    {
        public string CompanyToXML(ICompany company, XslCompiledTransform styleSheet)
        {
            return _Transform(new XElement("Company", new XAttribute("ID", company.ID), new XAttribute("Name", company.Name)).ToString(), styleSheet);
        }

        public string PersonToXML(IPerson2 person, XslCompiledTransform styleSheet)
        {
            return _Transform(new XElement("Person", new XAttribute("ID", person.ID), new XAttribute("Name", person.Name), new XAttribute("CompanyID", person.CompanyID)).ToString(), styleSheet);
        }

        internal static string _Transform(string xml, XslCompiledTransform styleSheet)
        {
            StringWriter retVal = new StringWriter();
            // The writer takes the stylesheet's own OutputSettings, so its xsl:output choices
            // apply. Disposing the writer at the end of the using block flushes it into retVal
            // before ToString reads it.
            using (XmlWriter writer = XmlWriter.Create(retVal, styleSheet.OutputSettings))
            {
                styleSheet.Transform(XmlReader.Create(new StringReader(xml)), writer);
            }
            return retVal.ToString();
        }
    }

    //Translates message XML by a stylesheet to a contact's fields and sets those the message gives; never the ID.
    public class TranslateToAB
    {
        public void SetCompanyProperties(string xml, ICompany company, XslCompiledTransform styleSheet)
        {
            // XElement.Parse needs the transform to produce exactly one root element, whose
            // attributes are named after the contact's fields.
            XElement fields = XElement.Parse(TranslateToXML._Transform(xml, styleSheet));
            // A missing attribute casts to null and keeps the current name. A present but empty
            // one, Name="", sets the name to "".
            company.Name = (string)fields.Attribute("Name") ?? company.Name;
        }

        public void SetPersonProperties(string xml, IPerson2 person, XslCompiledTransform styleSheet)
        {
            XElement fields = XElement.Parse(TranslateToXML._Transform(xml, styleSheet));
            person.Name = (string)fields.Attribute("Name") ?? person.Name;
            // Same rule as Name: a result without a CompanyID attribute leaves the person's
            // company as it was.
            person.CompanyID = (string)fields.Attribute("CompanyID") ?? person.CompanyID;
        }
    }
}
