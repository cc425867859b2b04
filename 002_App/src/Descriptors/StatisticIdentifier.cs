/*
 * Identifies one statistic by nine strings: scenario, object type, object name, display label,
 * data source, time period, category, statistic type and data item. An identifier can be built
 * from an `IStatisticsSourceProvider`, from raw strings, or from the attributes of an XML element.
 * The hash is computed once in each constructor, because every field is readonly. Equality and
 * ordering both go through `CompareTo`, which compares the fields case-insensitively in a fixed
 * order. `Encode` and `Decode` pack the type, time period and display name into one string for
 * binary storage, and `Decode` also accepts the older "type:period" form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ComponentExtensions;

namespace Descriptors
{
	internal struct StatisticIdentifier : IEquatable<StatisticIdentifier>, IComparable<StatisticIdentifier>
	{
		/// <summary>
		/// The four source fields come from the provider's info for `contextDataSource`, and
		/// `DisplayLabel` takes `SourceUnit`; the provider is dereferenced, so it must not be null.
		/// </summary>
		public StatisticIdentifier ( string scenarioName, string dataItem, string statisticType, string statisticCategory, string timePeriod, IStatisticsSourceProvider statisticDataSource, string contextDataSource )
		{
			ScenarioName = scenarioName;
			DataItem = dataItem;
			StatisticType = statisticType;
			StatisticCategory = statisticCategory;
			TimePeriod = timePeriod;
			StatisticsSourceInfo sourceInfo = statisticDataSource.GetStatisticsDataSourceInfo ( contextDataSource );

			DataSource = sourceInfo.SourceName;
			ObjectName = sourceInfo.SourceDescription;
			ObjectType = sourceInfo.SourceCategory;
			DisplayLabel = sourceInfo.SourceUnit;
			cachedHashCode = ComputeHash ( scenarioName, dataItem, statisticType, statisticCategory, timePeriod, DataSource, ObjectName, ObjectType, DisplayLabel );
		}

		public StatisticIdentifier ( string scenarioName, string dataItem, string statisticType, string statisticCategory, string timePeriod, string dataSource, string objectName, string objectType, string dataSourceObjectName )
		{
			ScenarioName = scenarioName;
			DataItem = dataItem;
			StatisticType = statisticType;
			StatisticCategory = statisticCategory;

			TimePeriod = timePeriod;

			DataSource = dataSource;
			ObjectName = objectName;
			ObjectType = objectType;
			DisplayLabel = dataSourceObjectName;

			cachedHashCode = ComputeHash ( scenarioName, dataItem, statisticType, statisticCategory, timePeriod, DataSource, ObjectName, ObjectType, DisplayLabel );
		}

		/// <summary>
		/// The reader must be positioned on the element that carries these attributes. A missing
		/// attribute gives null, except `TimePeriod`, which falls back to `Empty`, so a "whole run"
		/// period is stored as "" rather than null.
		/// </summary>
		public static StatisticIdentifier FromXml ( XmlReader reader )
		{
			string scenarioName = reader.GetAttribute ( "Scenario" );
			string objectType = reader.GetAttribute ( "ObjectType" );
			string objectName = reader.GetAttribute ( "ObjectName" );
			string dataSource = reader.GetAttribute ( "DataSource" );
			string timePeriod = reader.GetAttribute ( "TimePeriod" ) ?? Empty;
			string category = reader.GetAttribute ( "Category" );
			string type = reader.GetAttribute ( "Type" );
			string dataItem = reader.GetAttribute ( "DataItem" );
			string displayName = reader.GetAttribute ( "DisplayName" );
			return new StatisticIdentifier( scenarioName, dataItem, type, category, timePeriod, dataSource, objectName, objectType, displayName );
		}

		internal static string Encode ( string type, string timePeriod, string displayName )
		{
			var parts = new List<string> { type, !string.IsNullOrEmpty( timePeriod ) ? timePeriod : null, displayName };
			var encodedString = '\u0001' + string.Join ("\u001E", parts.Select( s => s ?? "\u001A"));
			return encodedString;
		}

		internal static void Decode(string effectiveStatType, out string type, out string timePeriod, out string displayName )
		{
			if ( effectiveStatType.IndexOf( '\u0001' ) == 0 )
			{
				var parts = new List<string> ( effectiveStatType.Substring ( 1 ).Split ( '\u001E' ) ).Select(s => s == "\u001A" ? null : s).ToArray();
				type = parts[0];
				timePeriod = parts[ 1 ] ?? Empty;
				displayName = parts[ 2 ];
			}
			else
			{
				// Old-format stat found.
				int index = effectiveStatType.IndexOf( ':' );

				// In the old form the text before the first colon is the type and the rest is the
				// period, so "Average:Day 1" gives "Average" and "Day 1". Without a colon the
				// whole string is the type, and no display name can be recovered.
				if ( index >= 0 )
				{
					type = effectiveStatType.Substring( 0, index );
					timePeriod = effectiveStatType.Substring( index + 1 );
				}
				else
				{
					type = effectiveStatType;
					timePeriod = Empty;
				}
				displayName = null;
			}
		}

		private readonly int cachedHashCode;

		public readonly string ScenarioName;
		public readonly string ObjectType;
		public readonly string ObjectName;
		public readonly string DisplayLabel;
		public readonly string DataSource;
		public readonly string TimePeriod;
		public readonly string StatisticCategory;
		public readonly string StatisticType;
		public readonly string DataItem;
		/// <summary>
		/// Falls back to `ObjectName` when no label was supplied. The `Encode` call and the XML
		/// writer both use this resolved value.
		/// </summary>
		public string DisplayName
		{
			get { return DisplayLabel ?? ObjectName; }
		}
		
		public static readonly string Empty = string.Empty;
		/// <summary>
		/// Hash uses case-insensitive string hashes, matching Equals, which compares without case.
		/// </summary>
		public override int GetHashCode () { return cachedHashCode; }

		/// <summary>
		/// Starts at 17 and, for each non-null field, multiplies by 23 and adds that field's
		/// `OrdinalIgnoreCase` hash. Null fields are skipped rather than adding anything.
		/// </summary>
		private static int ComputeHash ( string scenarioName, string dataItem, string statisticType, string statisticCategory, string timePeriod,
			string dataSource, string objectName, string objectType, string dataSourceObjectName )
		{
			int hashCode = 17;
			if ( scenarioName != null )
			{
				hashCode = (hashCode * 23) + StringComparer.OrdinalIgnoreCase.GetHashCode ( scenarioName );
			}

			if ( objectType != null )
			{
				hashCode = (hashCode * 23) + StringComparer.OrdinalIgnoreCase.GetHashCode ( objectType );
			}

			if ( objectName != null )
			{
				hashCode = (hashCode * 23) + StringComparer.OrdinalIgnoreCase.GetHashCode ( objectName );
			}

			if ( dataSource != null )
			{
				hashCode = (hashCode * 23) + StringComparer.OrdinalIgnoreCase.GetHashCode ( dataSource );
			}

			if ( timePeriod != null )
			{
				hashCode = (hashCode * 23) + StringComparer.OrdinalIgnoreCase.GetHashCode ( timePeriod );
			}

			if ( statisticCategory != null )
			{
				hashCode = (hashCode * 23) + StringComparer.OrdinalIgnoreCase.GetHashCode ( statisticCategory );
			}

			if ( statisticType != null )
			{
				hashCode = (hashCode * 23) + StringComparer.OrdinalIgnoreCase.GetHashCode ( statisticType );
			}

			if ( dataItem != null )
			{
				hashCode = (hashCode * 23) + StringComparer.OrdinalIgnoreCase.GetHashCode ( dataItem );
			}

			if ( dataSourceObjectName != null )
			{
				hashCode = (hashCode * 23) + StringComparer.OrdinalIgnoreCase.GetHashCode ( dataSourceObjectName );
			}

			return hashCode;
		}

		public bool Equals ( StatisticIdentifier other )
		{
			return CompareTo ( other ) == 0;
		}

		/// <summary>
		/// Fields are compared in this order: scenario, object type, object name, label, data
		/// source, period, category, data item, type. The first difference decides the result, so
		/// sorted lists group by scenario, then object.
		/// </summary>
		public int CompareTo ( StatisticIdentifier other )
		{
			int difference = StringExtensions.IgnoreCaseComparer ().Compare ( ScenarioName, other.ScenarioName );
			if ( difference == 0 )
			{
				difference = StringExtensions.IgnoreCaseComparer ().Compare ( ObjectType, other.ObjectType );
			}
			if ( difference == 0 )
			{
				difference = StringExtensions.IgnoreCaseComparer ().Compare ( ObjectName, other.ObjectName );
			}
			if ( difference == 0 )
			{
				difference = StringExtensions.IgnoreCaseComparer ().Compare ( DisplayLabel, other.DisplayLabel );
			}
			if ( difference == 0 )
			{
				difference = StringExtensions.IgnoreCaseComparer ().Compare ( DataSource, other.DataSource );
			}
			if ( difference == 0 )
			{
				difference = StringExtensions.IgnoreCaseComparer ().Compare ( TimePeriod, other.TimePeriod );
			}
			if ( difference == 0 )
			{
				difference = StringExtensions.IgnoreCaseComparer ().Compare ( StatisticCategory, other.StatisticCategory );
			}
			if ( difference == 0 )
			{
				difference = StringExtensions.IgnoreCaseComparer ().Compare ( DataItem, other.DataItem );
			}
			if ( difference == 0 )
			{
				difference = StringExtensions.IgnoreCaseComparer ().Compare ( StatisticType, other.StatisticType );
			}

			return difference;
		}

	} // End of struct.
} // End of namespace
