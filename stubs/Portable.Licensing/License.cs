// Stands in for Portable.Licensing's License, Customer and LicenseAttributes (the library is not served):
// the licence XML (<License><Id/><Quantity/><Customer/><Expiration/><LicenseAttributes/><Signature/></License>)
// and the members Welbevik.Archivar.License.PortableLicense reads.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Portable.Licensing
{
    public class License
    {
        internal readonly XElement xmlData;

        private License(XElement xmlData)
        {
            this.xmlData = xmlData;
        }

        public static License Load(TextReader reader)
        {
            return new License(XElement.Load(reader, LoadOptions.None));
        }

        public Guid Id => new Guid(GetTag("Id") ?? Guid.Empty.ToString());

        public int Quantity => int.Parse(GetTag("Quantity") ?? "0");

        public Customer Customer => new Customer(GetOrCreateElement("Customer"));

        public LicenseAttributes AdditionalAttributes => new LicenseAttributes(GetOrCreateElement("LicenseAttributes"));

        /// <summary>Stored as RFC 1123 text; a licence without the tag does not expire.</summary>
        public DateTime Expiration => DateTime.ParseExact(
            GetTag("Expiration") ?? DateTime.MaxValue.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture),
            "r", CultureInfo.InvariantCulture);

        private string GetTag(string name) => xmlData.Element(name)?.Value;

        private XElement GetOrCreateElement(string name)
        {
            var element = xmlData.Element(name);
            if (element == null)
            {
                element = new XElement(name);
                xmlData.Add(element);
            }
            return element;
        }
    }

    public class Customer
    {
        private readonly XElement xmlData;

        internal Customer(XElement xmlData)
        {
            this.xmlData = xmlData;
        }

        public string Name => xmlData.Element("Name")?.Value;

        public string Company => xmlData.Element("Company")?.Value;

        public string Email => xmlData.Element("Email")?.Value;
    }

    public class LicenseAttributes
    {
        private readonly XElement xmlData;

        internal LicenseAttributes(XElement xmlData)
        {
            this.xmlData = xmlData;
        }

        public bool Contains(string key) => Find(key) != null;

        public string Get(string key) => Find(key)?.Value;

        private XElement Find(string key) => xmlData.Elements("Attribute").FirstOrDefault(e => (string)e.Attribute("name") == key);
    }
}
