/*
 * Presents one replication's value of a statistic as a read-only row whose column titles come from
 * `DisplayName` attributes. The identifier fields pass straight through. The Statistic column and
 * `Value` both use the units chosen by the calculation context, so the value is converted once
 * when the getter runs, and the column title names the same unit.
 */
using System;
using System.ComponentModel;
using Dorvetec.DorvetecEnums;
using Descriptors;
using ComponentExtensions;

namespace Dorvetec.Containers
{
	[global::System.Reflection.Obfuscation( Exclude = true, ApplyToMembers = true )]
	internal class StatisticsReturnValueDetail
	{
		private readonly StatisticIdentifier _identifier;
		private readonly int _repNumber;
		private readonly double _value;
		private IStatisticsSettings _calculationContext;

		/// <summary>
		/// The value is kept in base units; the conversion happens each time `Value` is read, so
		/// changing `UnitType` later changes the result.
		/// </summary>
		public StatisticsReturnValueDetail ( StatisticIdentifier identifier, int repNumber, double value, UnitType unitType, IStatisticsSettings calculationContext )
		{
			_identifier = identifier;
			_repNumber = repNumber;
			_value = value;

			UnitType = unitType;
			_calculationContext = calculationContext;
		}
		internal StatisticIdentifier Identifier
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
		[DisplayName( "Replication" )]
		public int Replication
		{
			get { return _repNumber; }
		}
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
		[DisplayName( "Data Item" )]
		public string DataItem
		{
			get { return _identifier.DataItem; }
		}
		[DisplayName( "Category" )]
		public string StatisticCategory
		{
			get { return _identifier.StatisticCategory; }
		}
		[DisplayName( "Statistic" )]
		public string StatisticType
		{
			get
			{
				// Appends the unit name when the value has a unit, so the header names the same
				// unit that `Value` converts into.
				if ( UnitType != UnitType.None )
				{
					return string.Format ( "{0} ({1})", _identifier.StatisticType, UnitConversions.UnitName ( UnitType, GetUnitsFor( UnitType ) ) );
				}
				return _identifier.StatisticType;
			}
		}
		/// <summary>
		/// In the unit named in the Statistic column; NaN and infinity are left as they are.
		/// </summary>
		[DisplayName( "Value" )]
		public double Value
		{
			get
			{
				if ( UnitType != UnitType.None && !double.IsNaN( _value ) && !double.IsInfinity( _value ) )
				{
					// The null-conditional passes a null conversion table, and `GetUnitsFor`
					// passes 0, when no context was supplied.
					return UnitConversions.FromBaseUnits ( UnitType, GetUnitsFor( UnitType ), _calculationContext?.UnitConversions, _value );
				}
				return _value;
			}
		}
		[Browsable ( false )]
		public UnitType UnitType { get; set; }

		/// <summary>
		/// Falls back to 0 when the row was built without a context.
		/// </summary>
		private int GetUnitsFor ( UnitType unitType )
		{
			return _calculationContext == null ? 0 : _calculationContext.GetUnitsFor(unitType);
		}
	}
}
