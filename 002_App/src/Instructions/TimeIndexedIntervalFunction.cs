/*
 * Replaces the table reference at the top of the value stack with the interval size of a
 * time-indexed table, converted to base time units. The table's stored size and interval unit
 * subtype are the only inputs besides the unit conversion data. A table that is not time-indexed
 * yields 0 after an error report, and an unresolved reference leaves the slot untouched.
 */
using System;
using GalteZa;

namespace Instructions
{

	/// <summary>
	/// Interval size of a time-indexed table
	/// </summary>
	class TimeIndexedIntervalFunction : ValueProviders.ParameterizedNode
   {
      #region Constructors
      public TimeIndexedIntervalFunction(int binderLevel) : base(binderLevel)
		{
		}
      #endregion

      #region Override Interface In Paramters
      public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace tableElementRunSpaceAtDifferentScope, ref int instructionPointer, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int mIndex, Calendars.UnitConversions udm, bool errorAtDifferentScope, Properties.IErrorReporter errorReporter)
		{
			int posVariableMetric = instructionPointer - 1; // This is where the variable should be positioned NOW (it should be the first object on the Stack)
			Localization.ResolvedReference tableInfo = valueStack[posVariableMetric].GetTableRow();
			
			// An unresolved reference is reported, and the method returns without writing to the
			// slot.
			if (tableInfo?.GetTable() == null)
			{
            errorReporter.ReportError(Localization.ResourceStrings.ErrorCouldNotResolveTableReference(), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
				return ModelHelpers.Token2.Zero;
			}
			// Storing 0 keeps a number in the slot for later instructions after the error is
			// reported.
			if (!tableInfo.GetTable().TimeIndexed)
			{
            errorReporter.ReportError(String.Format(Localization.ResourceStrings.ErrorInvalidTimeIndexedTableFunction(), tableInfo.GetTable().Name, Expressions2.ReferenceNames.TimeIndexedIntervalKeyword), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
				valueStack[posVariableMetric] = new Expressions2.ExpressionValue(0d);
				return ModelHelpers.Token2.Zero;
			}

			// TimeIndexedIntervalSize is expressed in TimeIndexedIntervalUnitSubType and is
			// converted to the base time unit through udm; no conversion into the caller's
			// unitType follows, so the stored value stays in base units.
			double ret = ComponentExtensions.UnitConversions.ToBaseUnits(Dorvetec.DorvetecEnums.UnitType.Time, tableInfo.GetTable().TimeIndexedIntervalUnitSubType, (ComponentExtensions.ICurrencyAware)udm, (double)tableInfo.GetTable().TimeIndexedIntervalSize);
			valueStack[posVariableMetric] = (Expressions2.ExpressionValue)ret;

			return ModelHelpers.Token2.Zero;
		}

      public override bool RequiresRunSpaceToEvaluate()
      {
         // The result is built from table settings and udm alone.
         return false;
      }
      #endregion

      #region To Infix
      public override string ToInfixString(Func<String> popFunc, ModelHelpers.Operation pe)
      {
         return this.JoinNames(popFunc, () => Expressions2.ReferenceNames.TimeIndexedIntervalKeyword);
      }
      #endregion
   }
}
