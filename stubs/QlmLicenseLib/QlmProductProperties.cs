// Stand-in for the licence library QlmLicenseLib (a licence server that can't be had): product properties
// carried by a licence. Their signature never verifies here; Deserialize reads the plain XML form
// <properties><property section=".." name=".." type="int|bool|date|string" value=".."/></properties>.
namespace QlmLicenseLib
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;

    public interface IQlmProductProperty
    {
        string Section { get; }
        string Name { get; }
        object PropValue { get; }
    }

    public interface IQlmProductProperties
    {
        IQlmProductProperty GetProperty(string section, string name);
    }

    public class QlmProductProperty : IQlmProductProperty
    {
        public QlmProductProperty(string section, string name, object value)
        {
            Section = section ?? string.Empty;
            Name = name;
            PropValue = value;
        }

        public string Section { get; }
        public string Name { get; }
        public object PropValue { get; }
    }

    public class QlmProductProperties : IQlmProductProperties
    {
        private readonly List<QlmProductProperty> properties = new List<QlmProductProperty>();

        public QlmProductProperties()
        {
        }

        public QlmProductProperties(string xml)
        {
            if (!string.IsNullOrWhiteSpace(xml))
            {
                Deserialize(xml);
            }
        }

        public bool ValidateSignature(string signedXml, string rsaPublicKey, out string message)
        {
            message = "The product properties' signature cannot be verified: no licence key is available.";
            return false;
        }

        public void Deserialize(string xml)
        {
            properties.Clear();
            XmlDocument document = new XmlDocument { XmlResolver = null };
            document.LoadXml(xml);
            foreach (XmlElement element in document.GetElementsByTagName("property"))
            {
                string name = element.GetAttribute("name");
                if (name.Length == 0)
                {
                    continue;
                }
                string text = element.HasAttribute("value") ? element.GetAttribute("value") : element.InnerText;
                properties.Add(new QlmProductProperty(element.GetAttribute("section"), name, Convert(element.GetAttribute("type"), text)));
            }
        }

        public IQlmProductProperty GetProperty(string section, string name)
        {
            section = section ?? string.Empty;
            foreach (QlmProductProperty property in properties)
            {
                if (string.Equals(property.Section, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return property;
                }
            }
            return null;
        }

        private static object Convert(string type, string text)
        {
            switch ((type ?? string.Empty).ToLowerInvariant())
            {
                case "int":
                case "integer":
                    return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) ? (object)number : null;
                case "bool":
                case "boolean":
                    return bool.TryParse(text, out bool flag) ? (object)flag : null;
                case "date":
                case "datetime":
                    return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime date) ? (object)date : null;
                default:
                    return text;
            }
        }
    }
}
