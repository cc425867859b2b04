/*
 * Accumulates one response's observed values for one scenario and recomputes summary statistics
 * after each one. AddObservation stores the value with its replication number, updates minimum and
 * maximum, and calls CalculateStatistics, which takes the mean from a running sum and the
 * remaining figures from ConfidenceStatistics. Every property change is also forwarded to the
 * owning experiment; a suspend counter merges the many changes of one update into a single
 * notification for all properties. Observations are written to XML and read back, with reading
 * going through AddObservation so statistics are rebuilt from the stored values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml;
using App.Experiments;
using ComponentExtensions;
using Experimentation;
using Scheduling;
using Support;
using Xml;
using StringExtensions = ComponentExtensions.StringExtensions;

#pragma warning disable IDE0060

namespace ReplicationRunner
{
	/// <summary>
	/// Subscribes to the scenario's PropertyChanged in the constructor; Dispose or the finalizer
	/// removes that handler.
	/// </summary>
	internal class ResponseStatistics : INotifyPropertyChanged, IDisposable
	{
		private ExperimentResponse response;

		/// <summary>
		/// Position of the scenario among the experiment's instances when read from XML.
		/// </summary>
		private int index;

		public readonly ScenarioInstance Scenario;

		/// <summary>
		/// Statistics start as NaN until the first observation arrives; standard deviation and
		/// variance start at zero.
		/// </summary>
		private double halfWidth = double.NaN;

		private double lowerPercentile = double.NaN;

		private double median = double.NaN;

		private double upperPercentile = double.NaN;

		private double standardDeviation;

		private double variance;

		private const string ObservationsElementName = "Observations";

		/// <summary>
		/// Running total of every accepted value; NaN values that are not excluded make it NaN from
		/// then on.
		/// </summary>
		private double sum;

		private double lowerPercentileConfidenceIntervalStart = double.NaN;

		private double lowerPercentileConfidenceIntervalEnd = double.NaN;

		private double upperPercentileConfidenceIntervalStart = double.NaN;

		private double upperPercentileConfidenceIntervalEnd = double.NaN;

		private double average = double.NaN;

		private double minimum = double.NaN;

		private double maximum = double.NaN;

		private bool isBadResponse;

		/// <summary>
		/// Plain values used for the statistics, kept in step with observationRecords, which also
		/// carry replication numbers.
		/// </summary>
		private readonly List<double> observations = new List<double>();

		private readonly List<Observation> observationRecords = new List<Observation>();

		/// <summary>
		/// Nesting depth of SuspendNotifications calls; changes are deferred while it is above
		/// zero.
		/// </summary>
		private int suspendCount;

		/// <summary>
		/// Set when a change is raised while suspended, so ResumeNotifications knows to raise one
		/// notification.
		/// </summary>
		private bool notificationPending;

		public event PropertyChangedEventHandler PropertyChanged;

		internal ResponseStatistics(ScenarioInstance scenario, ExperimentResponse response, int index)
		{
			this.Scenario = scenario;
			this.response = response;
			this.index = index;
			this.Scenario.PropertyChanged += this.OnScenarioPropertyChanged;
		}

		[Browsable(false)]
		public int Index
		{
			get
			{
				return this.index;
			}
		}

		~ResponseStatistics()
		{
			this.Dispose(false);
		}

		private void OnScenarioPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
            // Only a scenario rename is relayed, as a change of ScenarioName.
            if (e.PropertyName == "Name")
            {
                this.OnPropertyChanged("ScenarioName");
            }
		}

		[Obfuscation(Exclude = true)]
		public string ScenarioName
		{
			get
			{
				return this.Scenario.InstanceName;
			}
		}

		[Browsable(false)]
		public ExperimentResponse Response
		{
			get
			{
				return this.response;
			}
		}

		[Obfuscation(Exclude = true)]
		public string ResponseName
		{
			get
			{
				return this.response.Name;
			}
		}

		private double NormalizeValue(double value)
		{
            // Infinite values are reported as NaN so callers test a single "no value" case; NaN
            // passes through unchanged.
            if (double.IsInfinity(value))
            {
                return double.NaN;
            }
            return value;
		}

		[Obfuscation(Exclude = true)]
		[DisplayName("Count")]
		public int Count
		{
			get
			{
				return this.observations.Count;
			}
		}

		[DisplayName("Mean")]
		[Obfuscation(Exclude = true)]
		public double Average
		{
			get
			{
				return this.NormalizeValue(this.average);
			}
			private set
			{
				this.average = value;
				this.OnPropertyChanged("Average");
			}
		}

		[Obfuscation(Exclude = true)]
		public double Minimum
		{
			get
			{
				return this.NormalizeValue(this.minimum);
			}
			private set
			{
				this.minimum = value;
				this.OnPropertyChanged("Minimum");
			}
		}

		[Obfuscation(Exclude = true)]
		public double Maximum
		{
			get
			{
				return this.NormalizeValue(this.maximum);
			}
			private set
			{
				this.maximum = value;
				this.OnPropertyChanged("Maximum");
			}
		}

		[Obfuscation(Exclude = true)]
		public double HalfWidth
		{
			get
			{
				return this.NormalizeValue(this.halfWidth);
			}
			private set
			{
				this.halfWidth = value;
				this.OnPropertyChanged("HalfWidth");
			}
		}

		[Obfuscation(Exclude = true)]
		[DisplayName("Mean CI Start")]
		public double AverageConfidenceIntervalStart
		{
			get
			{
				// The half-width is subtracted from the mean, so a NaN in either gives a NaN
				// start.
				return this.Average - this.HalfWidth;
			}
		}

		[DisplayName("Mean CI End")]
		[Obfuscation(Exclude = true)]
		public double AverageConfidenceIntervalEnd
		{
			get
			{
				return this.Average + this.HalfWidth;
			}
		}

		[DisplayName("Lower Percentile")]
		[Obfuscation(Exclude = true)]
		public double LowerPercentile
		{
			get
			{
				// The percentile properties and their intervals are returned as stored, without
				// the infinity-to-NaN mapping of the mean.
				return this.lowerPercentile;
			}
			private set
			{
				this.lowerPercentile = value;
				this.OnPropertyChanged("LowerPercentile");
			}
		}

		[Obfuscation(Exclude = true)]
		public double Median
		{
			get
			{
				return this.median;
			}
			private set
			{
				this.median = value;
				this.OnPropertyChanged("Median");
			}
		}

		[Obfuscation(Exclude = true)]
		[DisplayName("Upper Percentile")]
		public double UpperPercentile
		{
			get
			{
				return this.upperPercentile;
			}
			private set
			{
				this.upperPercentile = value;
				this.OnPropertyChanged("UpperPercentile");
			}
		}

		[DisplayName("Lower CI Start")]
		[Obfuscation(Exclude = true)]
		public double LowerPercentileConfidenceIntervalStart
		{
			get
			{
				return this.lowerPercentileConfidenceIntervalStart;
			}
			private set
			{
				this.lowerPercentileConfidenceIntervalStart = value;
				this.OnPropertyChanged("LowerPercentileConfidenceIntervalStart");
			}
		}

		[DisplayName("Lower CI End")]
		[Obfuscation(Exclude = true)]
		public double LowerPercentileConfidenceIntervalEnd
		{
			get
			{
				return this.lowerPercentileConfidenceIntervalEnd;
			}
			private set
			{
				this.lowerPercentileConfidenceIntervalEnd = value;
				this.OnPropertyChanged("LowerPercentileConfidenceIntervalEnd");
			}
		}

		[Obfuscation(Exclude = true)]
		[DisplayName("Upper CI Start")]
		public double UpperPercentileConfidenceIntervalStart
		{
			get
			{
				return this.upperPercentileConfidenceIntervalStart;
			}
			private set
			{
				this.upperPercentileConfidenceIntervalStart = value;
				this.OnPropertyChanged("UpperPercentileConfidenceIntervalStart");
			}
		}

		[Obfuscation(Exclude = true)]
		[DisplayName("Upper CI End")]
		public double UpperPercentileConfidenceIntervalEnd
		{
			get
			{
				return this.upperPercentileConfidenceIntervalEnd;
			}
			private set
			{
				this.upperPercentileConfidenceIntervalEnd = value;
				this.OnPropertyChanged("UpperPercentileConfidenceIntervalEnd");
			}
		}

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		
		public bool IsBadResponse {
			get => this.isBadResponse;
			internal set {
                this.isBadResponse = value;
                this.OnPropertyChanged("IsBadResponse");
            }
		}

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public ICollection Observations
		{
			// Observations and DoubleObservations return the same live list, so a change through
			// either is seen by both.
			get
			{
				return this.observations;
			}
		}

		[Browsable(false)]
		[Obfuscation(Exclude = true)]
		public ICollection<double> DoubleObservations
		{
			get
			{
				return this.observations;
			}
		}

		[Browsable(false)]
		public List<Observation> ObservationRecords
		{
			get
			{
				return this.observationRecords;
			}
		}

        private Experiment2 GetExperiment()
		{
			if (this.Scenario != null)
			{
				// Null when the scenario's definition is not an Experiment2, which makes the
				// getters below fall back to defaults.
				return this.Scenario.definition as Experiment2;
			}
            return null;
        }

        private global::Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType GetConfidenceLevel()
		{
			if (this.GetExperiment() != null)
			{
				return this.GetExperiment().ConfidenceLevel;
			}
            // Without an experiment a 95 percent confidence level is used.
            return global::Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Confidence95;
        }

        private double GetUpperPercentileFraction()
		{
			if (this.GetExperiment() != null)
			{
				// Percentiles are held as percentages, so an upper percentile of 90 becomes 0.9;
				// the default is 0.75.
				return this.GetExperiment().GetUpperPercentile() / 100.0;
			}
            return 0.75;
        }

        private double GetLowerPercentileFraction()
		{
			if (this.GetExperiment() != null)
			{
				return this.GetExperiment().GetLowerPercentile() / 100.0;
			}
            // Same conversion for the lower percentile; the default is 0.25.
            return 0.25;
        }

		[Browsable(false)]
		public double StandardDeviation
		{
			get
			{
				return this.standardDeviation;
			}
			set
			{
				this.standardDeviation = value;
			}
		}

		[Browsable(false)]
		public double Variance
		{
			get
			{
				return this.variance;
			}
			set
			{
				this.variance = value;
			}
		}

		internal void CalculateStatistics()
		{
            // Suspending here merges the setters' notifications; when called from AddObservation
            // the counter is already above zero.
            this.SuspendNotifications();
            // Divides the running sum by the count; called only after adding a value, so the count
            // is at least 1. Values 2, 4 and 9 give 15 / 3 = 5.
            this.Average = this.sum / (double)this.observations.Count;
            ConfidenceStatistics.SampleSummary result = ConfidenceStatistics.CreateSummary(this.observations, this.observations.Count, this.Average, this.GetConfidenceLevel(), this.GetLowerPercentileFraction(), this.GetUpperPercentileFraction());
            // HalfWidth takes the summary's standard error, which also sets the width of the
            // mean's interval.
            this.HalfWidth = result.Statistics.StandardError;
            this.StandardDeviation = result.Statistics.StandardDeviation;
            this.Variance = result.Statistics.Variance;
            this.LowerPercentile = result.PercentileLow;
            this.UpperPercentile = result.PercentileHigh;
            this.Median = result.Median;
            this.LowerPercentileConfidenceIntervalStart = result.LowerBoundLow;
            this.LowerPercentileConfidenceIntervalEnd = result.UpperBoundLow;
            this.UpperPercentileConfidenceIntervalStart = result.LowerBoundHigh;
            this.UpperPercentileConfidenceIntervalEnd = result.UpperBoundHigh;
            this.ResumeNotifications();
		}

		internal void AddObservation(double value, int replication)
		{
            // NaN is dropped before touching the sum or lists only when the response asks for it;
            // otherwise it is kept and makes the mean NaN.
            if (double.IsNaN(value) && this.Response.ExcludeNaN)
            {
                return;
            }
            // The sum is updated before the list, so it must only be changed where a value is also
            // added.
            this.sum += value;
            this.SuspendNotifications();
            this.observations.Add(value);
            this.observationRecords.Add(new Observation(value, replication));
            this.OnPropertyChanged(ObservationsElementName);
            this.OnPropertyChanged("Count");
            // Comparisons with NaN are false, so the NaN check seeds both bounds on the first
            // value: 5 then 3 gives a minimum of 3 and a maximum of 5.
            if (value < this.Minimum || double.IsNaN(this.Minimum))
            {
                this.Minimum = value;
            }
            if (value > this.Maximum || double.IsNaN(this.Maximum))
            {
                this.Maximum = value;
            }
            // Recomputes all statistics over the full list after every value, so reading n
            // observations costs n full passes.
            this.CalculateStatistics();
            this.ResumeNotifications();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(ObservationsElementName);
			// Scenario and response are stored by name; ReadResponseStatistics matches them back
			// by name.
			XmlFormatter.WriteAttribute(writer, "Scenario", this.ScenarioName ?? string.Empty);
			XmlFormatter.WriteAttribute(writer, "Response", this.ResponseName ?? string.Empty);
			foreach (Observation observation in this.observationRecords)
			{
				writer.WriteStartElement("Observation");
				// Invariant culture keeps the decimal separator the same whatever the machine's
				// locale.
				XmlFormatter.WriteAttribute(writer, "Value", observation.GetValue().ToString(CultureInfo.InvariantCulture));
				// -1 marks an unknown replication, and the attribute is then omitted.
				if (observation.GetReplication() != -1)
				{
					XmlFormatter.WriteIntAttribute(writer, "RepNum", observation.GetReplication());
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		private void ReadObservations(XmlReader reader)
		{
			XmlFormatter.ReadSimpleElement(reader, ObservationsElementName, null, new XmlFormatter.ReadBodyHandler(this.ReadObservationElement));
		}

		public static ResponseStatistics ReadResponseStatistics(XmlReader reader, Experiment2 experiment)
		{
            // Any other element name, or names matching no scenario or response, returns null.
            if (reader.Name == ObservationsElementName)
            {
                string scenarioName = reader.GetAttribute("Scenario");
                string responseName = reader.GetAttribute("Response");
                ScenarioInstance scenario = null;
                int scenarioIndex = 0;
                for (int i = 0; i < experiment.GetInstances().Count; i++)
                {
                    ScenarioInstance candidate = experiment.GetInstances()[i] as ScenarioInstance;
                    // The first instance whose name matches wins; its position becomes the
                    // statistics index.
                    if (StringExtensions.IsSameIgnoreCaseAlt(candidate.InstanceName, scenarioName))
                    {
                        scenario = candidate;
                        scenarioIndex = i;
                        break;
                    }
                }
                ExperimentResponse response = null;
                foreach (ExperimentResponse candidate in experiment.GetExperimentResponses())
                {
                    if (StringExtensions.IsSameIgnoreCaseAlt(candidate.Name, responseName))
                    {
                        response = candidate;
                        break;
                    }
                }
                if (scenario != null && response != null)
                {
                    ResponseStatistics statistics = new ResponseStatistics(scenario, response, scenarioIndex);
                    // Suspended while reading so the many AddObservation changes produce one
                    // notification at the end.
                    statistics.SuspendNotifications();
                    statistics.ReadObservations(reader);
                    statistics.ResumeNotifications();
                    return statistics;
                }
                return null;
            }
            return null;
        }

		private bool IsSuspended()
		{
			return this.suspendCount > 0;
		}

		private void SuspendNotifications()
		{
            this.suspendCount++;
		}

		/// <summary>
		/// Only the call that brings the counter back to zero raises the pending notification.
		/// </summary>
		private void ResumeNotifications()
		{
            this.suspendCount--;
			if (!this.IsSuspended() && this.notificationPending)
			{
                // A null property name signals that all properties may have changed.
                this.OnPropertyChanged(null);
            }
		}

		private void OnPropertyChanged(string propertyName)
		{
			if (this.IsSuspended())
			{
				// The change is only flagged; the property name is not kept, since resuming
				// announces all properties.
				this.notificationPending = true;
				return;
			}
			if (this.PropertyChanged != null)
			{
                // The owning experiment is told about every raised change, whether or not anyone
                // listens to this object.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
			(this.Scenario.definition as Experiment2).NotifyScenarioChanged(this.Scenario);
		}

		public void Dispose()
		{
            this.Dispose(true);
            GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The same cleanup runs from the finalizer and from Dispose; the flag does not change what
		/// happens.
		/// </summary>
		private void Dispose(bool disposing)
		{
            if (this.Scenario != null)
            {
                this.Scenario.PropertyChanged -= this.OnScenarioPropertyChanged;
            }
		}

		private bool ReadObservationElement(XmlReader reader)
		{
			return XmlFormatter.ReadSimpleElement(reader, "Observation", new XmlFormatter.ReadAttributesHandler(this.ReadObservationAttributes), null);
		}

		private void ReadObservationAttributes(XmlReader reader)
		{
			double value = double.NaN;
			// Defaults used when an attribute is absent: a NaN value and the -1 that WriteXml uses
			// for an unknown replication.
			int replication = -1;
			XmlFormatter.ReadBoolAttribute(reader, "Value", delegate(double d)
			{
				value = d;
			});
			XmlFormatter.ReadBoolAttribute(reader, "RepNum", delegate(int r)
			{
				replication = r;
			});
			// Goes through AddObservation, so ExcludeNaN, the sum and the statistics apply to read
			// values as to live ones.
			this.AddObservation(value, replication);
		}
	}
}
