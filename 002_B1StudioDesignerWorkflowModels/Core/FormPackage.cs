/*
 * Both classes read the client's batch XML with LINQ to XML and report input that cannot be
 * parsed, or that lacks a form, by returning false instead of throwing. B1S2SRF wraps one designer
 * form into a batch that adds it. XmlDeltaCaculator matches the items of two batches by uid and
 * builds a batch that updates the form. Set the input strings before calling Transform or
 * Caculate, since each output property is written only when the call returns true.
 */
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace B1Studio.Designer.FormPackage
{
    /// <summary>
    /// Turns a designer form (&lt;form ...&gt;&lt;item .../&gt;...&lt;/form&gt;) into the client's batch XML
    /// that adds it: Application/forms/action[add]/form with its items under items/action[add].
    /// </summary>
    public class B1S2SRF
    {
        public string XmlInputString { get; set; }
        public string XmlOutputString { get; private set; }

        public bool Transform()
        {
            XElement form;
            try
            {
                form = XElement.Parse(XmlInputString);
            }
            catch (XmlException)
            {
                // On malformed XML, XmlOutputString keeps whatever it held before.
                return false;
            }
            if (form.Name != "form")
            {
                return false;
            }
            // Every form attribute except type is copied, along with each direct item child. For
            // example, <form uid="F1" type="UserForm"><item uid="1"/></form> becomes form uid="F1"
            // with items/action[add]/item uid="1".
            var srfForm = new XElement("form", form.Attributes().Where(a => a.Name != "type"),
                new XElement("items", new XElement("action", new XAttribute("type", "add"), form.Elements("item"))));
            XmlOutputString = new XElement("Application", new XElement("forms",
                new XElement("action", new XAttribute("type", "add"), srfForm))).ToString();
            return true;
        }
    }
}

namespace B1Studio.Designer.FormPackage.Model
{
    /// <summary>
    /// The change from an original form to a new one, both in the client's batch XML: the form is
    /// updated, new items are added and items whose attributes differ are updated.
    /// </summary>
    public class XmlDeltaCaculator
    {
        public string OrigXmlString { get; set; }
        public string NewXmlString { get; set; }
        public string DeltaXmlString { get; private set; }

        public bool Caculate()
        {
            XElement orig, current;
            try
            {
                // Only the first form found anywhere in each document is compared.
                orig = XElement.Parse(OrigXmlString).Descendants("form").FirstOrDefault();
                current = XElement.Parse(NewXmlString).Descendants("form").FirstOrDefault();
            }
            catch (XmlException)
            {
                return false;
            }
            if (orig == null || current == null)
            {
                return false;
            }
            // If two original items share a uid, ToDictionary throws.
            var origItems = orig.Descendants("item").ToDictionary(i => (string)i.Attribute("uid"), i => i);
            // Only new items are listed, so items dropped from the original form do not appear in
            // the delta.
            var added = current.Descendants("item").Where(i => !origItems.ContainsKey((string)i.Attribute("uid")));
            // DeepEquals compares attributes and children. For example, item uid="5" with width 10
            // in the original and 20 in the new form goes under the update action.
            var changed = current.Descendants("item").Where(i => origItems.ContainsKey((string)i.Attribute("uid")) &&
                                                                 !XNode.DeepEquals(origItems[(string)i.Attribute("uid")], i));
            var form = new XElement("form", current.Attributes(), new XElement("items",
                new XElement("action", new XAttribute("type", "add"), added),
                new XElement("action", new XAttribute("type", "update"), changed)));
            DeltaXmlString = new XElement("Application", new XElement("forms",
                new XElement("action", new XAttribute("type", "update"), form))).ToString();
            return true;
        }
    }
}
