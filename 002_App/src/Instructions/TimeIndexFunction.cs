/*
 * Gives the current row of a time-indexed table as a 1-based number, written over the table
 * reference at the top of the value stack without moving the pointer. The interval index from the
 * table is shifted by one, and a run-context option can turn the no-row case into row 1. A table
 * that is not time-indexed yields 0 after an error report.
 */
using System;
using System.Collections.Generic;
using GalteZa;

namespace Instructions
{
   /// <summary>
   /// Returns the current row of a time-indexed table
   /// </summary>
   class TimeIndexFunction : ValueProviders.ParameterizedNode
   {
      #region Constructors
      public TimeIndexFunction(int binderLevel)
         : base(binderLevel)
      {
      }
      #endregion

      #region Override Interface In Paramters
      public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace tableElementRunSpaceAtDifferentScope, ref int instructionPointer, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int mIndex, Calendars.UnitConversions udm, bool errorAtDifferentScope, Properties.IErrorReporter errorReporter)
      {
         int posVariableTable = instructionPointer - 1; // This is where the variable should be positioned NOW (it should be the first object on the Stack)
         Localization.ResolvedReference tableInfo = valueStack[posVariableTable].GetTableRow();

         // An unresolved reference is reported and the slot is left holding the reference.
         if (tableInfo?.GetTable() == null)
         {
            errorReporter.ReportError(Localization.ResourceStrings.ErrorCouldNotResolveTableReference(), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
            return ModelHelpers.Token2.Zero;
         }

         // A table that is not time-indexed stores 0 in the table slot, as the success path
         // stores its row.
         if (!tableInfo.GetTable().TimeIndexed)
         {
            errorReporter.ReportError(String.Format(Localization.ResourceStrings.ErrorInvalidTimeIndexedTableFunction(), tableInfo.GetTable().Name, Expressions2.ReferenceNames.TimeIndexedRowKeyword), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
            valueStack[posVariableTable] = new Expressions2.ExpressionValue(0d);
            return ModelHelpers.Token2.Zero;
         }

         // The zero-based row for the current time, found through objectRunSpace; -1 stands for no
         // row.
         int index = tableInfo.GetTable().GetIntervalIndex(objectRunSpace, tokenRunSpace, tableElementRunSpace, udm);

         // When the run context sets this option, a no-row index of -1 becomes 0, so the result is
         // 1 instead of 0; objectRunSpace is checked for null before the cast.
         if (objectRunSpace != null && ((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext()?.TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows() == true && tableInfo.GetTable().TimeIndexed && index == -1)
         {
            index = 0;
         }
         // The index is made 1-based: index 4 stores 5, and -1 stores 0.
         valueStack[posVariableTable] = (Expressions2.ExpressionValue)(double)(index + 1);

         return ModelHelpers.Token2.Zero;
      }

      public override bool RequiresRunSpaceToEvaluate()
      {
         // The current row depends on the run space's time, so a run space is required.
         return true;
      }
      #endregion

      #region To Infix
      public override string ToInfixString(Func<String> popFunc, ModelHelpers.Operation pe)
      {
         return this.JoinNames(popFunc, () => Expressions2.ReferenceNames.TimeIndexedRowKeyword);
      }
      #endregion
   }
}
