using System.ComponentModel;
using System.Xml;
using Storage;
using Xml;

namespace Schedules
{
    /// <summary>
    /// The day pattern of each day of a work schedule's cycle, in day order.
    /// </summary>
    internal class DayPatternReferenceList : BindingList<DayPatternReference>
    {
        private readonly ObjectDefinition definition;

        internal DayPatternReferenceList(ObjectDefinition project)
        {
            definition = project;
            AllowEdit = true;
            AllowNew = true;
            AllowRemove = true;
        }

        protected override object AddNewCore()
        {
            DayPatternReference reference = new DayPatternReference(definition, null);
            Add(reference);
            return reference;
        }

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("DayPatterns");
            foreach (DayPatternReference reference in this)
            {
                reference.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// The cycle length is read before this element, so each day read names the pattern of the
        /// reference already at its position; days past the cycle are appended.
        /// </summary>
        internal bool ReadXml(XmlReader reader, XmlReadContext context, ObjectDefinition owner)
        {
            int index = 0;
            return XmlFormatter.ReadSimpleElement(reader, "DayPatterns", null, dayReader =>
            {
                DayPatternReference read = DayPatternReference.ReadReference(dayReader, owner);
                if (read == null)
                {
                    return false;
                }
                if (index < Count)
                {
                    this[index].SetDayPatternName(read.DayPatternName);
                }
                else
                {
                    Add(read);
                }
                index++;
                return true;
            });
        }
    }
}
