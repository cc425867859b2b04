/*
 * Keeps, per parameter name, an array of sample values together with an optional sum and sum of
 * squares, and derives mean and variance from those stored sums. Entries come from request arrays
 * via Create, where the sums are NaN, from Set, or from XML through ReadXml and FromXml. They
 * leave through the getters, ToArray, the Entries sequence or WriteXml. Samples and sums are
 * stored as given, so the derived figures are only as consistent as the caller's inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xml;
using DorvetecReplicationRunnerContracts;

namespace Localization
{
    internal class InputSampleCollection
    {
        private const string StatisticsElementName = "InputParameterSamples";
        private const string StatisticsElementNameItem = "InputParameterSample";
        private const string V4ValuesElementName = "SampleValues";
        private const string V4ValueElementName = "SampleValue";

        /// <summary>
        /// Keyed by parameter name; writing the same name again replaces the earlier entry, so
        /// duplicates keep the last one.
        /// </summary>
        private readonly Dictionary<string, SampleStatistics> _nameTuples = new Dictionary<string, SampleStatistics>();

        public InputSampleCollection()
        {
        }

        public static InputSampleCollection Create(RunReplicationRequestInputParameterSamples[] samples)
        {
            return new InputSampleCollection(samples);
        }

        /// <summary>
        /// Requests carry no sums, so both sums are NaN here and GetSum, GetMean and GetVariance
        /// return NaN for these entries until Set replaces them.
        /// </summary>
        private InputSampleCollection(RunReplicationRequestInputParameterSamples[] samples)
        {
            foreach (var riOutputValueSampleByName in samples)
            {
                this._nameTuples[riOutputValueSampleByName.Name] = new SampleStatistics(riOutputValueSampleByName.Samples, Double.NaN, Double.NaN);
            }
        }

        /// <summary>
        /// Sums are taken as supplied and not recomputed from or checked against the samples.
        /// </summary>
        public void Set(string name, double[] samples, double sumOfSamples, double sumOfSquaredSamples)
        {
            this._nameTuples[name] = new SampleStatistics(samples, sumOfSamples, sumOfSquaredSamples);
        }

        /// <summary>
        /// Returns the stored array itself, or null when the name is unknown.
        /// </summary>
        public double[] GetSamples(string name)
        {
            SampleStatistics n;
            if (this._nameTuples.TryGetValue(name, out n))
            {
                return n.Samples;
            }

            return null;
        }

        public double GetSum(string name)
        {
            SampleStatistics n;
            if (this._nameTuples.TryGetValue(name, out n))
            {
                return n.SumOfSamples;
            }

            return double.NaN;
        }

        public double GetSumOfSquares(string name)
        {
            SampleStatistics n;
            if (this._nameTuples.TryGetValue(name, out n))
            {
                return n.SumOfSquaredSamples;
            }

            return double.NaN;
        }

        /// <summary>
        /// Divides the stored sum by the sample count rather than summing the samples: a stored sum
        /// of 6 with samples {1,2,3} gives 2.
        /// </summary>
        public double GetMean(string name)
        {
            SampleStatistics n;
            if (this._nameTuples.TryGetValue(name, out n))
            {
                return n.SumOfSamples / n.Samples.Length;
            }

            return double.NaN;
        }

        /// <summary>
        /// Population variance as mean of squares minus squared mean: samples {1,2,3}, sum 6 and
        /// sum of squares 14 give 14/3 - 4 ≈ 0.667, dividing by n rather than n-1.
        /// </summary>
        public double GetVariance(string name)
        {
            SampleStatistics n;
            if (this._nameTuples.TryGetValue(name, out n))
            {
                var mean = this.GetMean(name);
                return n.SumOfSquaredSamples / n.Samples.Length - mean*mean;
            }

            return double.NaN;
        }

        /// <summary>
        /// Only names and samples are carried over; the sums are dropped, so Create on this output
        /// yields NaN sums again.
        /// </summary>
        public RunReplicationRequestInputParameterSamples[] ToArray()
        {
            return this._nameTuples.Select(
                    pair => new RunReplicationRequestInputParameterSamples
                    {
                        Name = pair.Key,
                        Samples = pair.Value.Samples,
                    })
                .ToArray();
        }

        /// <summary>
        /// Yields lazily, in dictionary order, exposing the stored sample arrays rather than
        /// copies.
        /// </summary>
        internal IEnumerable<Tuple<string, double[]>> Entries
        {
            get
            {
                foreach (var pair in _nameTuples)
                {
                    yield return Tuple.Create(pair.Key, pair.Value.Samples);
                }
            }
        }
        
        /// <summary>
        /// Writes one InputParameterSample per entry, with Name and both sums as attributes and a
        /// SampleValues child holding one SampleValue per sample; the three WriteEndElement calls
        /// close SampleValue, SampleValues and the item in turn.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(StatisticsElementName);
            foreach (var workOrderStatistic in _nameTuples)
            {
                writer.WriteStartElement(StatisticsElementNameItem);
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", workOrderStatistic.Key);
                XmlFormatter.WriteDoubleAttribute(writer, "SumOfSamples", workOrderStatistic.Value.SumOfSamples, 0.0);
                XmlFormatter.WriteDoubleAttribute(writer, "SumOfSquaredSamples", workOrderStatistic.Value.SumOfSquaredSamples, 0.0);
                writer.WriteStartElement(V4ValuesElementName);
                foreach (var workOrderStatisticSampleSample in workOrderStatistic.Value.Samples)
                {
                    writer.WriteStartElement(V4ValueElementName);
                    XmlFormatter.WriteDoubleAttribute(writer, "Value", workOrderStatisticSampleSample, 0.0);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Adds to or replaces entries already held by this instance; each item element is parsed
        /// by ReadSample.
        /// </summary>
        public bool ReadXml(XmlReader reader)
        {
            return XmlFormatter.ReadSimpleElement(reader, StatisticsElementName, null, ReadSample);
        }

        /// <summary>
        /// Returns null unless the reader is positioned on the root element; the result of ReadXml
        /// is not checked.
        /// </summary>
        public static InputSampleCollection FromXml(XmlReader reader)
        {
            if (reader.Name == StatisticsElementName)
            {
                var workOrderStats = new InputSampleCollection();
                workOrderStats.ReadXml(reader);
                return workOrderStats;
            }

            return null;
        }

        /// <summary>
        /// A missing sum attribute leaves 0 rather than NaN, and values are collected in document
        /// order; Set is called only when the item element was read successfully.
        /// </summary>
        private bool ReadSample(XmlReader reader)
        {
            string name = null;
            double sumsamples = 0;
            double sumsqdsamples = 0;
            var lsarray = new List<double>();
            if (XmlFormatter.ReadSimpleElement(
                reader,
                StatisticsElementNameItem,
                n =>
                {
                    XmlFormatter.ReadBoolAttribute(n, "Name", (string value) => name = value);
                    XmlFormatter.ReadBoolAttribute(n, "SumOfSamples", (double value) => sumsamples = value);
                    XmlFormatter.ReadBoolAttribute(n, "SumOfSquaredSamples", (double value) => sumsqdsamples = value);
                },
                v4 => XmlFormatter.ReadSimpleElement(
                    v4,
                    V4ValuesElementName,
                    null,
                    s => XmlFormatter.ReadSimpleElement(
                        s,
                        V4ValueElementName,
                        t => XmlFormatter.ReadBoolAttribute(t, "Value", (double value) => lsarray.Add(value)),
                        null)
                    )))
            {
                this.Set(name, lsarray.ToArray(), sumsamples, sumsqdsamples);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Holds the caller's array by reference: the constructor stores it without copying.
        /// </summary>
        private struct SampleStatistics
        {
            public readonly double[] Samples;
            public readonly double SumOfSamples;
            public readonly double SumOfSquaredSamples;

            public SampleStatistics(double[] samples, double sumOfSamples, double sumOfSquaredSamples)
            {
                Samples = samples;
                SumOfSamples = sumOfSamples;
                SumOfSquaredSamples = sumOfSquaredSamples;
            }
        }
    }
}
