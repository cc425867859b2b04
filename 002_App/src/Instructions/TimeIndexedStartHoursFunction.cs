/*
 * Replaces the table reference at the top of the value stack with the signed number of hours from
 * the model's current time to the start time of a time-indexed table. A table that is not
 * time-indexed yields 0 after an error report, and an unresolved reference leaves the slot
 * untouched.
 */
using System;
using GalteZa;

namespace Instructions
{

	/// <summary>
	/// Hours from now to the start time of a time-indexed table
	/// </summary>
	class TimeIndexedStartHoursFunction : ValueProviders.ParameterizedNode
   {
      #region Constructors
      public TimeIndexedStartHoursFunction(int binderLevel) : base(binderLevel)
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
			// Storing 0 keeps a number in the slot after the error is reported.
			if (!tableInfo.GetTable().TimeIndexed)
			{
            errorReporter.ReportError(String.Format(Localization.ResourceStrings.ErrorInvalidTimeIndexedTableFunction(), tableInfo.GetTable().Name, Expressions2.ReferenceNames.TimeIndexedOffsetKeyword), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
				valueStack[posVariableMetric] = new Expressions2.ExpressionValue(0d);
				return ModelHelpers.Token2.Zero;
			}

			// The start time minus the current time is positive while the start lies ahead and
			// negative once it has passed; for example, a start at 06:00 with the current time at
			// 09:30 gives -3.5.
			double ret = (tableInfo.GetTable().TimeIndexedStartTime - objectRunSpace.GetModelContext().CurrentTime()).TotalHours;
			valueStack[posVariableMetric] = (Expressions2.ExpressionValue)ret;

			return ModelHelpers.Token2.Zero;
		}

      public override bool RequiresRunSpaceToEvaluate()
      {
         return false;
      }
      #endregion

      #region To Infix
      public override string ToInfixString(Func<String> popFunc, ModelHelpers.Operation pe)
      {
         // The infix form is the offset keyword joined to the names produced by JoinNames.
         return this.JoinNames(popFunc, () => Expressions2.ReferenceNames.TimeIndexedOffsetKeyword);
      }
      #endregion
   }
}
