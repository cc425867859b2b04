using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Dorvetec.Containers;
using GalteZa;
using Dorvetec.DorvetecEnums;
using Descriptors;

namespace Bindings
{
	/// <summary>
	/// Contains the raw values for all statistics being monitored, at the objectified (not the XML text) level.
	/// Statistics are stored in the order encountered, replication by replication. So
	/// values for all statistics for a given replication are contiguous.
	/// </summary>
	internal class StatisticsReporter : IStatisticsArchive
	{
		#region private members

		/// <summary>
		/// Stamped onto every statistic this reporter creates; the parameterless constructor leaves
		/// it null.
		/// </summary>
		private string myScenarioName;
		/// <summary>
		/// Copied into each statistic as its replication number; defaults to 0.
		/// </summary>
		private int myReplicationNumber;
		private List<StatisticsReturnValue> myStatistics = new List<StatisticsReturnValue>();
		#endregion

		public StatisticsReporter()
			: this(null, 0)
		{ }
		public StatisticsReporter(string simulationName, int replicationNumber)
		{
			myScenarioName = simulationName;
			myReplicationNumber = replicationNumber;
		}



		#region IStatisticsArchive Members

		public List<StatisticsReturnValue> Statistics
		{
			get { return myStatistics; }
		}

		public void ReportStatistic(
			string dataItem,
			string statisticType,
			string statisticCategory,
			IStatisticsSourceProvider statisticDataSource,
			double value,
			string contextDataSource,
			StatisticsMode interestLevel,
			UnitType unitType)
		{
			// Passes StatisticIdentifier.Empty as the time period, so period-less statistics carry
			// an empty string rather than null.
			ReportStatistic(dataItem, statisticType, statisticCategory, StatisticIdentifier.Empty, statisticDataSource, value, contextDataSource, interestLevel, unitType);
		}

		public void ReportStatistic(
			string dataItem,
			string statisticType,
			string statisticCategory,
			string timePeriod,
			IStatisticsSourceProvider statisticDataSource,
			double value,
			string contextDataSource,
			StatisticsMode interestLevel,
			UnitType unitType)
		{
			var statistic = new StatisticsReturnValue(
				myScenarioName,
				myReplicationNumber,
				dataItem,
				statisticType,
				statisticCategory,
				timePeriod,
				statisticDataSource,
				value,
				contextDataSource,
				interestLevel,
				unitType);

			// Appended in reporting order, so one reporter's statistics stay contiguous and in the
			// order they were reported.
			myStatistics.Add(statistic);
		}

		#endregion

		#region Custom code for standalone (non-replication) runs

		/// <summary>
		/// Used for models that provide non-replication statistics from within a model or a library object.
		/// Sets up each external reply item to have the scenario information.
		/// </summary>
		/// <param name="scenario"></param>
		public void SetScenario( IScenario scenario )
		{
			// Only statistics already collected get the scenario; ones reported later keep a null
			// Scenario.
			myStatistics.ForEach( delegate( StatisticsReturnValue returnValue )
			{
				returnValue.Scenario = scenario;
			} );
		}

		#endregion

		#region Byte-serialization

		#region Internals

		/// <summary>
		/// Assigns the next free index to a string seen for the first time; duplicates keep their
		/// first index, and nulls take no slot.
		/// </summary>
		private void AddIfNeeded ( string name, Dictionary<string, int> namesToIndices, ref int index )
		{
			// Ignore null strings -- they'll just be dropped.
			if ( name != null )
			{
				if ( !namesToIndices.ContainsKey( name ) )
				{
					// Index is advanced only here, so indices stay dense from the starting value
					// with no gaps.
					namesToIndices [ name ] = index;
					index++;
				}
			}
		}
		#endregion

		#region Writing to stream

		/// <summary>
		/// The strategy used here is to collect all distinct strings (ObjectType, ObjectName, etc)
		/// into a table, mapping them to an int. Then for each statistic, we write the indices of those
		/// strings, along with the raw value of the statistic.
		/// 
		/// The stream will first include the string table, then the statistics themselves.
		/// </summary>
		/// <param name="stream"></param>
		public void Save ( Stream stream )
		{
			var namesToIndices = new Dictionary<string, int>();

			// 1-based indexing makes it easy to tell "null" afterwards -- anything != 0 is a valid index.
			int nameIndex = 1;

			foreach ( var statistic in Statistics )
			{
				// These fields register their strings in the table; the writer looks up each
				// field, or the encoded type, by its text.
				AddIfNeeded ( statistic.DataItem, namesToIndices, ref nameIndex );
				AddIfNeeded ( statistic.DataSource, namesToIndices, ref nameIndex );
				AddIfNeeded ( statistic.ObjectName, namesToIndices, ref nameIndex );
				AddIfNeeded ( statistic.ObjectType, namesToIndices, ref nameIndex );
				AddIfNeeded ( statistic.ScenarioName, namesToIndices, ref nameIndex );
				AddIfNeeded ( statistic.StatisticCategory, namesToIndices, ref nameIndex );
				AddIfNeeded ( statistic.StatisticType, namesToIndices, ref nameIndex );
				AddIfNeeded ( statistic.TimePeriod, namesToIndices, ref nameIndex );

				// The packed type, time period and display name form is written in place of the
				// plain type, so it must be in the table or the writer would emit -1 for it.
				AddIfNeeded ( StatisticIdentifier.Encode ( statistic.StatisticType, statistic.TimePeriod, statistic.DisplayName ), namesToIndices, ref nameIndex );
			}

			// Now write out the index as string mappings, then the statistics.
			var strings = new string [ namesToIndices.Count + 1 ];

			foreach ( var entry in namesToIndices )
			{
				// Index order comes from first appearance, so the array position equals the stored
				// index.
				strings [ entry.Value ] = entry.Key;
			}

			BinaryWriter writer = new BinaryWriter( stream );

			// Write out the number of strings first.
			writer.Write( strings.Length );

			// Then write each string, handling nulls as empty strings.
			foreach ( var item in strings )
			{
				if ( item == null )
				{
					writer.Write( string.Empty );
				}
				else
				{
					writer.Write( item );
				}
			}

			// And now write the statistics.
			writer.Write( Statistics.Count );

			// Each statistic writes its string fields as indices into the table just written; a
			// value missing from the map is written as -1.
			foreach ( StatisticsReturnValue statistic in Statistics )
			{
				statistic.WriteToByteStream( writer, namesToIndices );
			}
		}
		#endregion
		#region Reading from stream

		public void Load ( Stream stream, CancellationToken token )
		{
			// The reader is not disposed, so the caller keeps ownership of the stream.
			BinaryReader reader = new BinaryReader(stream);

			// Get all strings.
			int nameCount = reader.ReadInt32();
			string[] names = new string[ nameCount ];

			var namesToIndices = new Dictionary<string, int>( nameCount );

			for ( int i = 0; i < nameCount; i++ )
			{
				// BinaryWriter.Write(string) length-prefixes strings, so ReadString restores them
				// exactly, including the empty slot 0.
				names[ i ] = reader.ReadString();
				// A duplicated string keeps only its last index in the map; slot 0's empty string
				// also becomes a key.
				namesToIndices[ names[ i ] ] = i;
			}

			// Now, the statistics.
			int statisticCount = reader.ReadInt32();
			for ( int i = 0; i < statisticCount; i++ )
			{
				// Cancellation stops between records, so the list keeps whatever was read so far
				// and the stream is left partway through.
				if ( token.IsCancellationRequested )
				{
					break;
				}

				// Loaded statistics get no calculation context, so their display values use unit
				// index 0 until one is assigned.
				Statistics.Add( StatisticsReturnValue.CreateFromByteStream ( reader, names, namesToIndices, null ) );
			}
		}
		#endregion
		#endregion
	}
}
