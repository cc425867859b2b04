/*
 * Describes one input parameter by name, the number of samples it was estimated from and its
 * sample moments, and saves or restores that as an InputParameterInfo element.
 */
using System.Xml;

namespace ReplicationRunner
{
    internal struct InputParameterInfo
    {
        public readonly string Name;
        public readonly int NumberOfSamples;
        public readonly PropertyGrid.SampleMoments Moments;

        public InputParameterInfo(string name, int numberOfSamples, PropertyGrid.SampleMoments moments)
        {
            Name = name;
            NumberOfSamples = numberOfSamples;
            Moments = moments;
        }

        private const string InputParameterInfoElement = "InputParameterInfo";

        public void WriteXml(XmlWriter xw)
        {
            xw.WriteStartElement(InputParameterInfoElement);
            Xml.XmlFormatter.WriteAttributeIfNotEmpty(xw, "Name", Name);
            Xml.XmlFormatter.WriteIntAttributeIfChanged(xw, "NumberOfSamples", NumberOfSamples, 0);
            // The three moment fields go to the SecondMoment, ThirdMoment and FourthMoment
            // attributes in that order, and TryRead passes those attributes back to the
            // SampleMoments constructor in the same order.
            Xml.XmlFormatter.WriteDoubleAttribute(xw, "SecondMoment", Moments.firstMoment, 0d);
            Xml.XmlFormatter.WriteDoubleAttribute(xw, "ThirdMoment", Moments.secondMoment, 0d);
            Xml.XmlFormatter.WriteDoubleAttribute(xw, "FourthMoment", Moments.thirdMoment, 0d);
            xw.WriteEndElement();
        }

        public static bool TryRead(XmlReader xr, out InputParameterInfo ipMoment)
        {
			string name = null;
			// Missing attributes leave these defaults, so a missing NumberOfSamples reads as 0,
			// the same value that WriteXml passes as the default.
			int numberOfSamples = 0;
			double secondMoment = 0;
			double thirdMoment = 0;
			double fourthMoment = 0;

			// The element name is checked first, so on any other element ReadSimpleElement is not
			// called and the method returns false with a default value.
			if (xr.Name == InputParameterInfoElement && Xml.XmlFormatter.ReadSimpleElement(xr, InputParameterInfoElement, xr2 =>
            {
				Xml.XmlFormatter.ReadBoolAttribute(xr, "Name", (string n) => name = n);
				Xml.XmlFormatter.ReadBoolAttribute(xr, "NumberOfSamples", (int int_) => numberOfSamples = int_);
				Xml.XmlFormatter.ReadBoolAttribute(xr, "SecondMoment", (double dbl) => secondMoment = dbl);
				Xml.XmlFormatter.ReadBoolAttribute(xr, "ThirdMoment", (double dbl) => thirdMoment = dbl);
				Xml.XmlFormatter.ReadBoolAttribute(xr, "FourthMoment", (double dbl) => fourthMoment = dbl);
			}, null))
            {
                ipMoment = new InputParameterInfo(name, numberOfSamples, new PropertyGrid.SampleMoments(secondMoment, thirdMoment, fourthMoment));
                return true;
            }

            // if we get here, something is wrong
            ipMoment = default(InputParameterInfo);
            return false;
        }
    }
}
