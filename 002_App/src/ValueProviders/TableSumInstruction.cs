/*
 * Sums a numeric table column over an inclusive row range and replaces the table reference at the
 * top of the value stack with the total. The row expressions give the lower bound, the upper bound
 * and an optional per-row condition. Both bounds are converted from base units, floored and
 * checked against the row count from LocateRow. Each row in the range is then entered through a
 * rented row-set fence, and its cell is added when the condition holds. The total is converted
 * from base units once at the end.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ValueProviders
{
   class TableSumInstruction : ModelHelpers.Operation
   {
      private readonly ModelElements.NumericProperty m_tableColumn;
      /// <summary>
      /// By position, this holds the lower bound at 0, the upper bound at 1 and an optional row
      /// condition at 2.
      /// </summary>
      private readonly List<Expressions2.IExpressionNode> m_rowExpressions;

      public TableSumInstruction(ModelElements.NumericProperty tableColumn, List<Expressions2.IExpressionNode> lowerUpperStepIndex, int binderLevel)
      {
         //Store the TableColumn this expression manager gets it's reference for LATER
         m_tableColumn = tableColumn;
         m_rowExpressions = lowerUpperStepIndex;

         // The argument count is 10 times binderLevel plus 9; for example, level 1 gives 19.
         base.SetArgumentCount((10 * binderLevel) + 9);

         // A result count of 0 matches Evaluate, which writes the sum over the table reference
         // without moving the pointer.
         base.SetResultCount(0);
      }

      public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace tableElementRunSpaceAtDifferentScope, ref int instructionPointer, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int mIndex, Calendars.UnitConversions udm, bool errorAtDifferentScope, Properties.IErrorReporter errorReporter)
      {
         int posVariableTable = instructionPointer - 1; // This is where the variable should be positioned NOW (it should be the first object on the Stack)
         Localization.ResolvedReference tableInfo = valueStack[posVariableTable].GetTableRow();

         // An unresolved reference is reported, and the method returns without writing to the
         // slot.
         if (tableInfo?.GetTable() == null)
         {
            errorReporter.ReportError(Localization.ResourceStrings.ErrorCouldNotResolveTableReference(), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
            return ModelHelpers.Token2.Zero;
         }
         // The number of located rows is the upper limit for both bounds.
         int rowListCount = tableInfo.GetTable().LocateRow(tokenRunSpace, tableElementRunSpace, tableInfo.GetTableOwnerRunSpace());

         // The bound is converted from base units into the caller's unit and then floored, so 3.7
         // becomes 3; anything below 1 or above the row count is reported, and the method returns
         // without writing.
         double lower = Math.Floor(ComponentExtensions.UnitConversions.FromBaseUnits(unitType, mIndex, (ComponentExtensions.ICurrencyAware)udm, m_rowExpressions[0].GetForeignExpressionValue(tokenRunSpace, objectRunSpace, tableElementRunSpace, tableElementRunSpaceAtDifferentScope, unitType, mIndex, udm, errorAtDifferentScope, errorReporter).GetNumber()));
         if (lower < 1 || lower > rowListCount)
         {
            errorReporter.ReportError(String.Format(Localization.ResourceStrings.ErrorTablePropertySumStartingRowOutOfRange(), lower.ToString(), GetInfixString()), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
            return ModelHelpers.Token2.Zero;
         }

         // The upper bound gets the same conversion, flooring and range check as the lower bound.
         double upper = Math.Floor(ComponentExtensions.UnitConversions.FromBaseUnits(unitType, mIndex, (ComponentExtensions.ICurrencyAware)udm, m_rowExpressions[1].GetForeignExpressionValue(tokenRunSpace, objectRunSpace, tableElementRunSpace, tableElementRunSpaceAtDifferentScope, unitType, mIndex, udm, errorAtDifferentScope, errorReporter).GetNumber()));
         if (upper < 1 || upper > rowListCount)
         {
            errorReporter.ReportError(String.Format(Localization.ResourceStrings.ErrorTablePropertySumEndingRowOutOfRange(), upper.ToString(), GetInfixString()), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
            return ModelHelpers.Token2.Zero;
         }

         // Loop through the values
         double thisSum = 0;
         int curLoopIndex;
         // The bounds may come in either order: a lower of 5 and an upper of 2 sum rows 2 to 5.
         int actualStart = (int)Math.Min(lower, upper);
         int actualEnd = (int)Math.Max(lower, upper);
         for (curLoopIndex = actualStart; curLoopIndex <= actualEnd; curLoopIndex++)
         {
            // The fence token is the zero-based position, tokenRunSpace falls back to
            // objectRunSpace when it is null, and CurrentIndex gives the table row to read.
            using (Descriptors.RowSetFence resetKeys = ((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext().GetFencePool().RentRowSet(tokenRunSpace ?? objectRunSpace, tableInfo.GetTable(), tableInfo.GetTableOwnerRunSpace(), tableElementRunSpace, (Descriptors.FenceToken)(curLoopIndex - 1)))
            {
               // The condition is evaluated inside each row's fence and only values above 0
               // include the row; with just two expressions, every row in the range is added.
               if (m_rowExpressions.Count == 2 || m_rowExpressions[2].GetForeignExpressionValue(tokenRunSpace, objectRunSpace, tableElementRunSpace, tableElementRunSpaceAtDifferentScope, unitType, mIndex, udm, errorAtDifferentScope, errorReporter).GetNumber() > 0)
               {
                  // The cell is cast to UnitizedNumericProperty and evaluated with null as its
                  // different-scope run space.
                  ModelElements.UnitizedNumericProperty tableColumnTextToUse = (ModelElements.UnitizedNumericProperty)tableInfo.GetTable().GetTableInfo().Rows[resetKeys.CurrentIndex()][m_tableColumn.ColumnIndex];
                  thisSum += (double)tableColumnTextToUse.Evaluate(tokenRunSpace, objectRunSpace, tableElementRunSpace, (LogExpressions.ElementRunSpace)null, errorAtDifferentScope, -1);
               }
            }
         } // end for row loop

         // The cells are added as evaluated and the total is converted from base units only once;
         // for example, cells of 2 and 3 in base units store FromBaseUnits(5).
         valueStack[posVariableTable] = (Expressions2.ExpressionValue)ComponentExtensions.UnitConversions.FromBaseUnits(unitType, mIndex, (ComponentExtensions.ICurrencyAware)udm, thisSum);
         return ModelHelpers.Token2.Zero;
      }

      private string GetInfixString()
      {
         // This text, the column name followed by Sum and each row expression's ToString, is used
         // in the range error messages and in the infix form.
         return String.Format("{0}.Sum({1})", m_tableColumn.Name, string.Join(",", m_rowExpressions.Select(e => e.ToString())));
      }

      public override string ToInfixString(Func<string> popFunc, ModelHelpers.Operation predecessor)
      {
         return this.JoinNames(popFunc, new Func<string>(this.BuildInfixString));
      }

      public override ModelHelpers.InstructionClassification Classification
      {
         get
         {
            return ModelHelpers.InstructionClassification.Constant2;
         }
      }

      private string BuildInfixString()
      {
         return this.GetInfixString();
      }
   }
}
