/*
 * Holds one observed statistic: an identifier, a replication number, a raw value in base units, a
 * unit kind and an interest flag. The summary interface presents this single value as its average,
 * minimum and maximum, and reports NaN for the spread. The display properties convert units
 * through an optional `IStatisticsSettings` context and then pass the result through
 * `DecimalConverter`. Instances are written to and read from XML, or a binary stream whose string
 * table is built by the caller; `StatisticsReporter` builds that table and calls the byte-stream
 * methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Descriptors;
using ComponentExtensions;
using Xml;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace Dorvetec.Containers
{
	[Obfuscation( Exclude = true, ApplyToMembers = true )]
	internal class StatisticsReturnValue : IStatisticsReturnValueSummary, IComparable<IStatisticsReturnValueSummary>, IScenarioResult, IComparable<StatisticsReturnValue>
	{
		#region Basic data.
		/// <summary>
		/// Every naming property below reads through this struct, so replacing it, as both readers
		/// do, changes all of them at once.
		/// </summary>
		private StatisticIdentifier _identifier;

		public StatisticIdentifier Identifier
		{
			get
			{
				return _identifier;
			}
		}
		[DisplayName( "Scenario" )]
		public string ScenarioName
		{
			get { return _identifier.ScenarioName; }
		}
		[DisplayName( "Replication #" )]
		public int ReplicationNumber { get; set; }
		[DisplayName( "Object Type" )]
		public string ObjectType
		{
			get { return _identifier.ObjectType; }
		}
		[DisplayName( "Object Name" )]
		public string ObjectName
		{
			get { return _identifier.ObjectName; }
		}
		[DisplayName( "Display Name" )]
		public string DisplayName
		{
			get { return _identifier.DisplayName; }
		}
		[DisplayName( "Data Source" )]
		public string DataSource
		{
			get { return _identifier.DataSource; }
		}
		[DisplayName( "Time Period" )]
		public string TimePeriod
		{
			get { return _identifier.TimePeriod; }
		}
		[DisplayName( "Category" )]
		public string StatisticCategory
		{
			get { return _identifier.StatisticCategory; }
		}
		[DisplayName( "Statistic" )]
		public string StatisticType
		{
			get { return _identifier.StatisticType; }
		}
		[DisplayName( "Data Item" )]
		public string DataItem
		{
			get { return _identifier.DataItem; }
		}
		[DisplayName( "Value" )]
		public double Value { get; set; }
		#endregion
		#region IStatisticsReturnValueSummary implementation
		/// <summary>
		/// A single observation has no distribution, so average, minimum and maximum are all just
		/// `Value`.
		/// </summary>
		public double Average
		{
			get { return Value; }
		}
		public double Minimum
		{
			get { return Value; }
		}
		public double Maximum
		{
			get { return Value; }
		}
		/// <summary>
		/// NaN because one sample has no spread; `CorrectedForUnits` leaves NaN untouched, and
		/// `DecimalConverter` turns it into its flag value.
		/// </summary>
		public double HalfWidth
		{
			get { return double.NaN; }
		}
		public double StandardDeviation
		{
			get { return double.NaN; }
		}
		/// <summary>
		/// Converts only finite values that have a unit. Without a context, the unit index is 0 and
		/// the conversion table passed is null.
		/// </summary>
		private double CorrectedForUnits ( double val )
		{
			if ( UnitType != UnitType.None && !double.IsNaN( val ) && !double.IsInfinity( val ) )
			{
				return UnitConversions.FromBaseUnits ( UnitType, GetUnitsFor( UnitType ), _calculationContext == null ? null : (ICurrencyAware)_calculationContext.UnitConversions, val );
			}
			return val;
		}
		[Browsable( false )]
		public UnitType UnitType { get; set; }
		#endregion
		#region Convenience Methods

		public decimal AverageForDisplay
		{
			get { return Descriptors.DecimalConverter.ToDecimal ( CorrectedForUnits ( Average ) ); }
		}
		public decimal MinimumForDisplay
		{
			get { return Descriptors.DecimalConverter.ToDecimal ( CorrectedForUnits ( Minimum ) ); }
		}
		public decimal MaximumForDisplay
		{
			get { return Descriptors.DecimalConverter.ToDecimal ( CorrectedForUnits ( Maximum ) ); }
		}
		public decimal HalfWidthForDisplay
		{
			get { return Descriptors.DecimalConverter.ToDecimal ( CorrectedForUnits ( HalfWidth ) ); }
		}
		public decimal StandardDeviationForDisplay
		{
			get { return Descriptors.DecimalConverter.ToDecimal ( CorrectedForUnits ( StandardDeviation ) ); }
		}
		/// <summary>
		/// With a unit, this gives the type followed by the unit name in parentheses, which matches
		/// the units `CorrectedForUnits` applies to the values.
		/// </summary>
		public string StatisticTypeForDisplay
		{
			get
			{
				if ( UnitType != UnitType.None )
				{
					return string.Format ( "{0} ({1})", _identifier.StatisticType, UnitConversions.UnitName ( UnitType, GetUnitsFor( UnitType ) ) );
				}
				return _identifier.StatisticType;
			}
		}
		/// <summary>
		/// A null, empty or whitespace period means the statistic covers the whole run, shown as
		/// "Run".
		/// </summary>
		public string TimePeriodForDisplay
		{
			get
			{
				if ( !string.IsNullOrWhiteSpace ( TimePeriod ) )
				{
					return TimePeriod;
				}
				return "Run";
			}
		}
		public IStatisticsSettings CalculationContext
		{
			get { return _calculationContext; }
			set { _calculationContext = value; }
		}
		/// <summary>
		/// Returns 0 when no context has been attached.
		/// </summary>
		private int GetUnitsFor ( UnitType unitType )
		{
			return _calculationContext == null ? 0 : _calculationContext.GetUnitsFor(unitType);
		}
		private IStatisticsSettings _calculationContext = null;
		#endregion


		[Browsable(false)]
		public IScenario Scenario;
		/// <summary>
		/// Defaults to Mode1, so instances made by the internal and parameterless constructors
		/// start out interesting.
		/// </summary>
		private StatisticsMode _interestLevel = StatisticsMode.Mode1;
		public bool IsInteresting
		{
			get { return _interestLevel == StatisticsMode.Mode1; }
			// False stores `default(StatisticsMode)`, so the only states this setter can produce
			// are Mode1 and the default.
			set { _interestLevel = value ? StatisticsMode.Mode1 : default(StatisticsMode); }
		}

		/// <summary>
		/// The identifier resolves the source, name, type and label through the provider; no
		/// calculation context is set, so display values stay in base units until
		/// `CalculationContext` is assigned.
		/// </summary>
		public StatisticsReturnValue ( string scenarioName, int replicationNumber, string dataItem, string statisticType,
			string statisticCategory, string timePeriod, IStatisticsSourceProvider statisticDataSource, double value, string contextDataSource, StatisticsMode interestLevel,
			UnitType unitType )
		{
			_identifier = new StatisticIdentifier( scenarioName, dataItem, statisticType, statisticCategory, timePeriod, statisticDataSource, contextDataSource );
			ReplicationNumber = replicationNumber;
			Value = value;
			_interestLevel = interestLevel;
			UnitType = unitType;
		}

		/// <summary>
		/// Copies the summary's identifier and unit and supplies a new replication value. The
		/// calculation context is not copied.
		/// </summary>
		public static StatisticsReturnValue ObservationFrom(StatisticsReturnValueSummary summary, int replicationNumber, double value)
		{
			return new StatisticsReturnValue ( summary, replicationNumber, value, summary.IsInteresting ? StatisticsMode.Mode1 : default(StatisticsMode) );
		}

		private StatisticsReturnValue ( StatisticsReturnValueSummary summary, int replicationNumber, double value, StatisticsMode interestLevel )
		{
			_identifier = summary.Identifier;
			ReplicationNumber = replicationNumber;
			Value = value;
			_interestLevel = interestLevel;
			UnitType = summary.UnitType;
		}

		internal StatisticsReturnValue ( StatisticIdentifier identifier, int replicationNumber, double value, UnitType unitType,
			IStatisticsSettings statisticsCalculationContext )
		{
			_identifier = identifier;
			ReplicationNumber = replicationNumber;
			Value = value;
			UnitType = unitType;
			_calculationContext = statisticsCalculationContext;
		}

		/// <summary>
		/// Used by `CreateFromXml` and `CreateFromByteStream`, which fill the identifier and values
		/// after construction; until then the identifier's fields are all null.
		/// </summary>
		public StatisticsReturnValue ()
		{
		}

		/// <summary>
		/// Handy for quick-n-dirty debugging
		/// </summary>
		public override string ToString ()
		{
			return ScenarioName + " #" + ReplicationNumber.ToString () + ", " + ObjectType + ", " + ObjectName + ", " + DataSource + ", " + TimePeriodForDisplay + ", " + StatisticCategory + ", " + StatisticType + " " + DataItem + ", " + Value.ToString ( "0.####" ) + (IsInteresting ? "" : " (not interesting)");
		}

		#region XML serialization
		private const string STATISTIC_XML_ELEMENT = "Statistic";

		/// <summary>
		/// `UnitType` is written only when it is not None, and `Interesting` only when it is false.
		/// The reader relies on the same defaults: a missing unit leaves `UnitType` unset, and a
		/// missing flag leaves the Mode1 default in place.
		/// </summary>
		public void WriteToXml ( XmlWriter writer )
		{
			writer.WriteStartElement ( STATISTIC_XML_ELEMENT );
			XmlFormatter.WriteAttribute ( writer, "Scenario", ScenarioName );
			XmlFormatter.WriteAttribute ( writer, "Replication", ReplicationNumber.ToString ( CultureInfo.InvariantCulture ) );
			XmlFormatter.WriteAttribute ( writer, "ObjectType", ObjectType );
			XmlFormatter.WriteAttribute ( writer, "ObjectName", ObjectName );
			// This writes the resolved display name, which `FromXml` stores as the label.
			XmlFormatter.WriteAttribute ( writer, "DisplayName", DisplayName );
			XmlFormatter.WriteAttribute ( writer, "DataSource", DataSource );
			XmlFormatter.WriteAttribute ( writer, "TimePeriod", TimePeriod );
			XmlFormatter.WriteAttribute ( writer, "Category", StatisticCategory );
			XmlFormatter.WriteAttribute ( writer, "Type", StatisticType );
			XmlFormatter.WriteAttribute ( writer, "DataItem", DataItem );

			if ( UnitType != UnitType.None )
			{
				XmlFormatter.WriteAttribute ( writer, "UnitType", UnitType.ToString () );
			}

			// Default now is interesting, so mark the uninteresting ones.
			if ( !IsInteresting )
			{
				XmlFormatter.WriteAttribute ( writer, "Interesting", "False" );
			}

			XmlFormatter.WriteAttribute ( writer, "Value", Value.ToString ( CultureInfo.InvariantCulture ) );

			writer.WriteEndElement ();
		}

		private void ReadFromXml ( XmlReader reader )
		{
			XmlFormatter.ReadSimpleElement ( reader, STATISTIC_XML_ELEMENT, ( XmlReader attr ) =>
			{
				_identifier = StatisticIdentifier.FromXml ( attr );
				XmlFormatter.ReadBoolAttribute ( attr, "Replication", ( int i ) => ReplicationNumber = i );
				XmlFormatter.ReadBoolAttribute<UnitType>( attr, "UnitType", ut => UnitType = ut );
				XmlFormatter.ReadBoolAttribute ( attr, "Interesting", ( bool b ) => IsInteresting = b );
				XmlFormatter.ReadBoolAttribute ( attr, "Value", ( double d ) => Value = d );
			}, null );
		}

		/// <summary>
		/// Returns null, without reading anything, when the reader is not positioned on a
		/// "Statistic" element.
		/// </summary>
		public static StatisticsReturnValue CreateFromXml ( XmlReader reader )
		{
			if ( reader.Name == STATISTIC_XML_ELEMENT )
			{
				var statistic = new StatisticsReturnValue();
				statistic.ReadFromXml ( reader );
				return statistic;
			}
			return null;
		}
		#endregion

		#region Byte serialization
		#region Helpers

		/// <summary>
		/// Returns -1 for null or unmapped strings. `GetNameFromList` turns -1 back into null, so
		/// null fields survive the round trip.
		/// </summary>
		private int GetIndexFromMap ( string value, Dictionary<string, int> nameIndexMap )
		{
			int index = 0;

			if ( value != null && nameIndexMap.TryGetValue ( value, out index ) )
			{
				return index;
			}

			return -1;
		}
		#endregion
		#region Writing
		/// <summary>
		/// The field order here must match `ReadFromByteStream` exactly. Type, period and display
		/// name are stored as one index of their encoded string, so the map must contain
		/// `Encode(...)` for this statistic; `Save` adds it.
		/// </summary>
		public void WriteToByteStream ( BinaryWriter writer, Dictionary<string, int> nameIndexMap )
		{
			writer.Write ( GetIndexFromMap( ScenarioName, nameIndexMap ) );
			writer.Write ( ReplicationNumber );
			writer.Write ( GetIndexFromMap( ObjectType, nameIndexMap ) );
			writer.Write ( GetIndexFromMap( ObjectName, nameIndexMap ) );
			writer.Write ( GetIndexFromMap( DataSource, nameIndexMap ) );
			writer.Write ( GetIndexFromMap( StatisticCategory, nameIndexMap ) );
			writer.Write ( GetIndexFromMap( StatisticIdentifier.Encode(StatisticType, TimePeriod, DisplayName), nameIndexMap ) );
			writer.Write ( GetIndexFromMap( DataItem, nameIndexMap ) );
			writer.Write ( (int) UnitType );
			writer.Write ( IsInteresting );
			writer.Write ( Value );
		}
		#endregion
		#region Reading
		/// <summary>
		/// An index that is negative or past the table's end gives null.
		/// </summary>
		private string GetNameFromList ( int index, string[] names )
		{
			if ( index >= 0 && index < names.Length )
			{
				return names[ index ];
			}
			return null;
		}

		private void ReadFromByteStream ( BinaryReader reader, string[] names, Dictionary<string, int> namesToIndices )
		{
			string scenarioName = GetNameFromList( reader.ReadInt32(), names );
			ReplicationNumber = reader.ReadInt32();
			string objectType = GetNameFromList( reader.ReadInt32(), names );
			string objectName = GetNameFromList( reader.ReadInt32(), names );
			string dataSource = GetNameFromList( reader.ReadInt32(), names );
			string category = GetNameFromList( reader.ReadInt32(), names );
			string type = GetNameFromList( reader.ReadInt32(), names );
			string dataItem = GetNameFromList( reader.ReadInt32(), names );

			// This is where we have to convert back from the packed information.
			StatisticIdentifier.Decode( type, out type, out string timePeriod, out string displayName );

			// The decoded type and period are new substrings. When the table holds an equal
			// string, that table instance is used instead, so repeated values share one string.
			if ( namesToIndices.TryGetValue ( type, out int index ) )
			{
				type = GetNameFromList ( index, names ) ?? type;
			}

			if ( namesToIndices.TryGetValue ( timePeriod, out index) )
			{
				timePeriod = GetNameFromList ( index, names ) ?? timePeriod;
			}

			_identifier = new StatisticIdentifier( scenarioName, dataItem, type, category, timePeriod, dataSource, objectName, objectType, displayName );

			// The unit, flag and value follow the eight index fields, in the order the writer
			// emits them.
			UnitType = (UnitType) reader.ReadInt32 ();
			IsInteresting = reader.ReadBoolean ();
			Value = reader.ReadDouble ();
		}

		public static StatisticsReturnValue CreateFromByteStream ( BinaryReader reader, string[] names, Dictionary<string, int> namesToIndices, IStatisticsSettings statisticCalculationContext )
		{
			// The context is set before reading so that the display properties can convert units
			// as soon as the object is returned.
			var value = new StatisticsReturnValue
			{
				_calculationContext = statisticCalculationContext
			};
			value.ReadFromByteStream ( reader, names, namesToIndices );

			return value;
		}
		#endregion
		#endregion

		#region IComparable<StatisticsReturnValue> Members

		/// <summary>
		/// Sorts by identifier and then by replication, so one statistic's replications end up next
		/// to each other.
		/// </summary>
		public int CompareTo ( StatisticsReturnValue other )
		{
			// First compare the ID's.
			int difference = Identifier.CompareTo ( other.Identifier );

			// If those are the same, compare the reps.
			if ( difference == 0 )
			{
				difference = ReplicationNumber.CompareTo ( other.ReplicationNumber );
			}

			return difference;
		}
		public int CompareTo ( IStatisticsReturnValueSummary other )
		{
			return CompareTo ( other as StatisticsReturnValue );
		}

		#endregion
	}
}
