/*
 * Holds helpers for expressions together with the currency settings. FlagSet stores indexed
 * booleans in a 32-bit vector, or in a bit array when more than 32 are needed. SequenceHelper
 * reduces a sequence to the one value all its items share, and CastingEnumerator presents an
 * enumerator of a derived type as its base type. CurrencyConversionSettings keeps per-currency
 * conversion factors read from and written to XML. CurrencyFilter tracks the default currency,
 * keeps its code and symbol in step, notifies its callback source on change, and reads the
 * conversion list back through the owner's run settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using ComponentExtensions;
using Storage;

namespace Expressions2
{
    /// <summary>
    /// The storage mode is fixed at construction: a count up to 32 uses the BitVector32, and a
    /// count above 32 uses a BitArray of that size.
    /// </summary>
    internal struct FlagSet
    {
        private BitVector32 bits;
        private BitArray extendedBits;

        public FlagSet(int count)
        {
            bits = new BitVector32();
            extendedBits = null;

            if (count > 32)
            {
                extendedBits = new BitArray(count);
            }
        }

        /// <summary>
        /// All 32 vector bits are set and there is no BitArray, so every index taken through the
        /// vector path reads true.
        /// </summary>
        public static readonly FlagSet AllSet = new FlagSet()
        {
            bits = new BitVector32(-1),
            extendedBits = null
        };

        public bool this[int index]
        {
            get
            {
                if (extendedBits != null)
                {
                    return extendedBits[index];
                }
                else
                {
                    // BitVector32's int indexer takes a mask rather than a position, so index 3 is
                    // read through mask 8.
                    return bits[1 << index];
                }
            }
            set
            {
                if (extendedBits != null)
                {
                    extendedBits[index] = value;
                }
                else
                {
                    bits[1 << index] = value;
                }
            }
        }
    }

    internal class BuildInfo
    {
        public static readonly DateTime ReleaseDate = new DateTime(2026, 5, 21);
    }

    internal class SequenceHelper
    {
        public delegate TResult Selector<TResult, TSource>(TSource item);

        public delegate void Producer<T>(Action<T> callback);

        public static T SingleValueOrDefault<T, T2>(IEnumerable<T2> source, Selector<T, T2> selector)
        {
            return SingleValueOrDefault(source, selector, default);
        }

        public static T SingleValueOrDefault<T, T2>(IEnumerable<T2> source, Selector<T, T2> selector, T defaultValue)
        {
            bool found = false;
            return SingleValueOrDefault(source, selector, defaultValue, out found);
        }

        /// <summary>
        /// Copies the source into a list once, then compares each item's selected value with the
        /// first item's, using the default equality comparer and stopping at the first difference.
        /// Values 5, 5, 5 return 5 with found true. Values 5, 6, 5 return defaultValue after the
        /// second item with found false. An empty source also returns defaultValue with found
        /// false.
        /// </summary>
        public static T SingleValueOrDefault<T, T2>(IEnumerable<T2> source, Selector<T, T2> selector, T defaultValue, out bool found)
        {
            found = false;
            List<T2> items = new List<T2>(source);

            if (items.Count == 0)
            {
                return defaultValue;
            }

            var test_value = selector(items[0]);
            for (int i = 1; i < items.Count; i++)
            {
                var value = selector(items[i]);
                if (!EqualityComparer<T>.Default.Equals(value, test_value))
                {
                    return defaultValue;
                }
            }

            found = true;
            return test_value;
        }

        public static T SingleValueOrDefault<T, T2>(Producer<T2> producer, Selector<T, T2> selector)
        {
            bool found;

            return SingleValueOrDefault(producer, selector, out found);
        }

        /// <summary>
        /// The producer calls back once per item, and the local Collect appends each one to a list.
        /// That list is then reduced with default(T) as the fallback, so both no items and
        /// disagreeing values give default.
        /// </summary>
        public static T SingleValueOrDefault<T, T2>(Producer<T2> producer, Selector<T, T2> selector, out bool found)
        {
            List<T2> items = new List<T2>();

            producer(Collect);

            return SingleValueOrDefault(items, selector, default, out found);

            void Collect(T2 item)
            {
                items.Add(item);
            }
        }
    }

    /// <summary>
    /// Presents each TSource item as TResult. The TSource : TResult constraint ensures every item
    /// converts, and Dispose and Reset are passed straight to the inner enumerator.
    /// </summary>
    internal sealed class CastingEnumerator<TSource, TResult> : IEnumerator<TResult>
        where TSource : TResult
    {
        private IEnumerator<TSource> inner;

        public CastingEnumerator(IEnumerable<TSource> source)
        {
            inner = source.GetEnumerator();
        }

        public TResult Current => (TResult)inner.Current;

        public void Dispose()
        {
            inner.Dispose();
        }

        public void Reset()
        {
            inner.Reset();
        }

        object System.Collections.IEnumerator.Current
        {
            get
            {
                return inner.Current;
            }
        }

        public bool MoveNext()
        {
            return inner.MoveNext();
        }
    }
}

namespace Calendars
{
    /// <summary>
    /// Holds conversion factors per currency. Entries come from AddConversion or from XML, and only
    /// currencies whose catalog entry has a non-null Name are kept.
    /// </summary>
    internal class CurrencyConversionSettings : Buffers.ConversionTable
    {
        /// <summary>
        /// Pairs a catalog currency with a factor that starts at 1.0 and only ever holds positive
        /// values.
        /// </summary>
        public class CurrencyConversion : Buffers.ConversionRate
        {
            private readonly Buffers.ColumnDescriptor currency;
            private double factor;

            public CurrencyConversion(Buffers.ColumnDescriptor currency)
            {
                this.currency = currency;
                factor = 1.0;
            }

            public Buffers.ColumnDescriptor CurrencyInfo
            {
                get
                {
                    return currency;
                }
            }

            public double ConversionFactor
            {
                get
                {
                    return factor;
                }
            }

            /// <summary>
            /// Non-positive values are ignored and the previous factor stays, so setting 0 or -2
            /// after construction leaves 1.0.
            /// </summary>
            public void SetConversionFactor(double value)
            {
                if (value > 0.0)
                {
                    factor = value;
                }
            }

            private const string ElementName = "CurrencyConversion";

            internal void WriteXml(XmlWriter writer, Xml.ItemsDocumentWriter context)
            {
                writer.WriteStartElement(ElementName);

                Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "Code", currency.Name);
                Xml.XmlFormatter.WriteDoubleAttribute(writer, "ConversionFactor", factor, 0.0);

                writer.WriteEndElement();
            }

            /// <summary>
            /// Returns null unless the reader is on a CurrencyConversion element whose Code maps to
            /// a catalog entry with a non-null Name. A missing ConversionFactor leaves 1.0, and a
            /// non-positive one is dropped by SetConversionFactor, which also gives 1.0.
            /// </summary>
            internal static CurrencyConversion ReadConversion(XmlReader reader, Xml.XmlReadContext context)
            {
                if (reader.Name == ElementName)
                {
                    string code = null;
                    double conversionFactor = 1.0;

                    Xml.XmlFormatter.ReadSimpleElement(reader, ElementName, elementReader =>
                    {
                        Xml.XmlFormatter.ReadBoolAttribute(elementReader, "Code", delegate (string q)
                        {
                            code = q;
                        });

                        Xml.XmlFormatter.ReadBoolAttribute(elementReader, "ConversionFactor", delegate (double q)
                        {
                            conversionFactor = q;
                        });
                    }, null);

                    if (code != null)
                    {
                        var info = Buffers.CurrencyCatalog.FindCurrency(code);
                        if (info.Name != null)
                        {
                            var result = new CurrencyConversion(info);
                            result.SetConversionFactor(conversionFactor);

                            return result;
                        }
                    }
                }

                return null;
            }
        }

        private List<Buffers.ConversionRate> conversions = new List<Buffers.ConversionRate>();

        public List<Buffers.ConversionRate> Conversions
        {
            get
            {
                return conversions;
            }
        }

        /// <summary>
        /// An unknown code is skipped without an error. No check is made for an existing entry, so
        /// adding the same code twice stores two conversions.
        /// </summary>
        public void AddConversion(string code, double factor)
        {
            Buffers.ColumnDescriptor info = Buffers.CurrencyCatalog.FindCurrency(code);

            if (info.Name != null)
            {
                var conversion = new CurrencyConversion(info);
                conversion.SetConversionFactor(factor);
                conversions.Add(conversion);
            }
        }

        internal bool HasConversions()
        {
            return conversions != null && conversions.Count > 0;
        }

        private const string ElementName = "CurrencyConversions";

        internal void WriteXml(XmlWriter writer, Xml.ItemsDocumentWriter context)
        {
            writer.WriteStartElement(ElementName);

            foreach (var conv in conversions)
            {
                (conv as CurrencyConversion).WriteXml(writer, context);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Each child goes through ReadConversion. A recognized conversion is appended to the
        /// existing list, which is not cleared first, and the delegate returns true; an
        /// unrecognized one makes it return false.
        /// </summary>
        internal bool ReadXml(XmlReader reader, Xml.XmlReadContext context)
        {
            return Xml.XmlFormatter.ReadSimpleElement(reader, ElementName, null, elementReader =>
            {
                var test = CurrencyConversion.ReadConversion(elementReader, context);

                if (test != null)
                {
                    conversions.Add(test);
                    return true;
                }

                return false;
            });
        }
    }

    /// <summary>
    /// Tracks the default currency name together with its numeric code and symbol. All three change
    /// only through SetDefaultCurrency, so they stay in step, and the starting value is USD.
    /// </summary>
    internal class CurrencyFilter : Buffers.CurrencySettings
    {
        private readonly CallbackSource source;

        private string defaultCurrency;
        private int defaultCurrencyCode;
        private string currencySymbol;

        /// <summary>
        /// Sets the starting currency directly rather than through ChangeCurrency, so construction
        /// does not notify the source.
        /// </summary>
        public CurrencyFilter(CallbackSource source)
        {
            this.source = source;
            SetDefaultCurrency(DefaultCurrencyName);
        }

        public ObjectDefinition GetCurrencySource()
        {
            return (source != null) ? source.GetOwner() : null;
        }

        public string DefaultCurrency
        {
            get
            {
                return defaultCurrency;
            }
        }

        /// <summary>
        /// Accepts only non-blank names of exactly three characters and upper-cases them. "eur"
        /// becomes "EUR", while "EURO" or "" are ignored with no notification.
        /// </summary>
        public void ChangeCurrency(string currency)
        {
            if (!string.IsNullOrWhiteSpace(currency) && currency.Length == 3)
            {
                SetDefaultCurrency(currency.ToUpperInvariant());

                // The notification is skipped when there is no callback source, as GetCurrencySource
                // also allows a null source.
                source?.NotifyChanged();
            }
        }

        /// <summary>
        /// Returns the names in the run settings' conversion list. It returns null, not an empty
        /// sequence, when there is no owner, coordinator or run settings.
        /// </summary>
        public IEnumerable<string> ConversionCurrencies
        {
            get
            {
                var owner = GetCurrencySource();
                if (owner != null)
                {
                    var session = owner.Coordinator;
                    if (session != null)
                    {
                        var settings = session.GetRunSettings();
                        if (settings != null)
                        {
                            var properties = settings.GetUnitsProvider();

                            return
                                properties.CurrencyConversions.Conversions.Select(
                                q => q.CurrencyInfo.Name);
                        }
                    }
                }

                return null;
            }
        }

        public int DefaultCurrencyCode
        {
            get
            {
                return defaultCurrencyCode;
            }
        }

        private const string DefaultCurrencyName = "USD";

        public string CurrencySymbol()
        {
            return currencySymbol;
        }

        /// <summary>
        /// Code and symbol both come from the catalog for the given name, with no validity check
        /// here. Callers are the constructor with USD and ChangeCurrency after its length check.
        /// </summary>
        private void SetDefaultCurrency(string currency)
        {
            defaultCurrency = currency;
            defaultCurrencyCode = Buffers.CurrencyCatalog.EncodeCurrencyCode(defaultCurrency);
            currencySymbol = Buffers.CurrencyCatalog.FindCurrency(defaultCurrency).Label;
        }

        /// <summary>
        /// True for any default currency other than USD, compared ignoring case.
        /// </summary>
        internal bool IsNonDefaultCurrency()
        {
            return !StringExtensions.IsSameIgnoreCase(defaultCurrency, DefaultCurrencyName);
        }

        private const string ElementName = "CurrencyFilter";

        internal void WriteXml(XmlWriter writer, Xml.ItemsDocumentWriter context)
        {
            writer.WriteStartElement(ElementName);

            Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "DefaultCurrency", defaultCurrency);

            writer.WriteEndElement();
        }

        /// <summary>
        /// The value read goes through ChangeCurrency, so it gets the same length check and
        /// upper-casing. A value that passes also notifies the source.
        /// </summary>
        internal bool ReadXml(XmlReader reader, Xml.XmlReadContext context)
        {
            return Xml.XmlFormatter.ReadSimpleElement(reader, ElementName, delegate
            {
                Xml.XmlFormatter.ReadBoolAttribute(reader, "DefaultCurrency", delegate (string q)
                {
                    ChangeCurrency(q);
                });
            }, null);
        }
    }
}
