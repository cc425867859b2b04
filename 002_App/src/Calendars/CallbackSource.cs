using ComponentExtensions;
using Storage;

namespace Calendars
{
    /// <summary>
    /// The currency settings of one object definition: its default currency, offered as the unit
    /// filter of currency values. A change of currency is reported back to the owning definition.
    /// </summary>
    internal class CallbackSource : ICurrencyFilterProvider
    {
        private readonly ObjectDefinition owner;

        private readonly CurrencyFilter currencyFilter;

        public CallbackSource(ObjectDefinition owner)
        {
            this.owner = owner;
            currencyFilter = new CurrencyFilter(this);
        }

        public ObjectDefinition GetOwner()
        {
            return owner;
        }

        public Buffers.CurrencySettings CurrencyFilter
        {
            get
            {
                return currencyFilter;
            }
        }

        /// <summary>
        /// Tells the owner its settings changed, so tables and dependants refresh their units.
        /// </summary>
        public void NotifyChanged()
        {
            owner?.ApplyChanges();
        }

        /// <summary>
        /// Writes the settings (the CurrencyFilter element) into the definition's XML.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer, Xml.ItemsDocumentWriter context)
        {
            currencyFilter.WriteXml(writer, context);
        }

        /// <summary>
        /// Reads a CurrencyFilter element; false, with the reader unmoved, on any other element.
        /// </summary>
        public bool TryReadXml(System.Xml.XmlReader reader, Xml.XmlReadContext context)
        {
            return currencyFilter.ReadXml(reader, context);
        }
    }
}
