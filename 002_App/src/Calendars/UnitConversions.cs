using System;
using System.Xml;
using ComponentExtensions;

namespace Calendars
{
    /// <summary>
    /// The currency context of a run setup: the currency conversion rates saved with the setup,
    /// and the currency filter of the model it runs, looked up when asked so it follows the model.
    /// </summary>
    internal class UnitConversions : ICurrencyAware
    {
        private readonly Func<CallbackSource> currencySource;

        private readonly CurrencyConversionSettings currencyConversions = new CurrencyConversionSettings();

        public UnitConversions(Func<CallbackSource> currencySource)
        {
            this.currencySource = currencySource;
        }

        /// <summary>
        /// Null when there is no source or it has no currency settings; conversions then use
        /// the base currency as the default.
        /// </summary>
        public ICurrencyFilterProvider GetUnitFilter()
        {
            return currencySource?.Invoke();
        }

        public Buffers.ConversionTable CurrencyConversions
        {
            get
            {
                return currencyConversions;
            }
        }

        /// <summary>
        /// Rates are written only when there are some, so setups without rates stay unchanged.
        /// </summary>
        internal void WriteXml(XmlWriter writer, Xml.ItemsDocumentWriter context)
        {
            if (currencyConversions.HasConversions())
            {
                currencyConversions.WriteXml(writer, context);
            }
        }

        internal bool ReadXml(XmlReader reader, Xml.XmlReadContext context)
        {
            return currencyConversions.ReadXml(reader, context);
        }
    }
}
