using System;
using System.Linq;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace Instructions
{
   /// <summary>
   /// Random-row value or column average like TableAverageFunction, but each row is entered through
   /// the row manager so row views and row context apply.
   /// </summary>
   class TableIterativeAverageFunction : ValueProviders.ParameterizedNode
   {
      private readonly Properties2.PropertyDefinition m_property;

      /// <summary>
      /// Constructor
      /// </summary>
      public TableIterativeAverageFunction(Properties2.PropertyDefinition parameterName, int binderLevel) : base(binderLevel)
      {
         //Store the property this expression manager gets it's reference for LATER
         m_property = parameterName;

         base.SetResultCount(0);
      }
      #region Override Interface In Paramters

      /// <summary>
      /// Add paramters as they stack up and adjust binder level as needed.
      /// </summary>
      public override string IncrementParameterCount()
      {
         CurrentParameterCount++;

         if (CurrentParameterCount > 1)
         {
            return Localization.ResourceStrings.ErrorInvalidNumberOfParameters();
         }
         SetResultCount(-1);
         return null;
      }

      /// <summary>
      /// Evaluate method, will associate the property name to the bound value on the stack
      /// </summary>
      public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace tableElementRunSpaceAtDifferentScope, ref int instructionPointer, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int mIndex, Calendars.UnitConversions udm, bool errorAtDifferentScope, Properties.IErrorReporter errorReporter)
      {
         int streamIndex = 0;
         if (ParameterCount == 1)
         {
            // The optional stream index is popped before the table slot is located; a negative
            // value is reported but still used.
            streamIndex = (int)(double)valueStack[--instructionPointer];
            if (streamIndex < 0)
            {
               errorReporter.ReportError(String.Format(Localization.ResourceStrings.ErrorNegativeRandomNumberStreamException(), streamIndex), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
            }
         }

         int posVariableTable = instructionPointer - 1; // This is where the variable should be positioned NOW (it should be the first object on the Stack)
         Localization.ResolvedReference tableInfo = valueStack[posVariableTable].GetTableRow();

         if (tableInfo?.GetTable() == null)
         {
            errorReporter.ReportError(Localization.ResourceStrings.ErrorCouldNotResolveTableReference(), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
            return ModelHelpers.Token2.Zero;
         }

         //get row count
         int rowListCount = tableInfo.GetTable().LocateRow(tokenRunSpace, tableElementRunSpace, tableInfo.GetTableOwnerRunSpace());
         // An empty table is reported and evaluation stops without sampling or entering a row.
         if (rowListCount == 0)
         {
            errorReporter.ReportError(String.Format(Localization.ResourceStrings.ErrorTableOrRepeatGroupFunctionUnableToFindARowIndex(), m_property.Name, Expressions2.ReferenceNames.RandomValueKeyword, tableInfo.GetTable().Name), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
            return ModelHelpers.Token2.Zero;
         }

         // A ceiling over (0, n] gives a one-based row; the token passed to EnterRow is
         // zero-based.
         int rowToUse = (int)Math.Ceiling(((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext().EventRegistry().GetStream(streamIndex).Uniform(0d, (double)rowListCount, errorAtDifferentScope));

         LogExpressions.ElementRunSpace tableElementRunSpaceToUse = null;
         // The element run space is passed only when the run checks the specific run space
         // context of table row references, as in TableColumnReference.
         if (((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext().AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences())
         {
            tableElementRunSpaceToUse = tableElementRunSpace;
         }
         Expressions2.ExpressionValue returnValue;
         using (Descriptors.RowSetFence resetKeys = ((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext().GetFencePool().RentRowSet(tokenRunSpace, tableInfo.GetTable(), tableInfo.GetTableOwnerRunSpace(), tableElementRunSpaceToUse, (Descriptors.FenceToken)(rowToUse - 1)))
         {
            // The row is read through the fence's current index, so the token is mapped to the
            // actual data row.
            returnValue = (Expressions2.ExpressionValue)tableInfo.GetTable().GetTableInfo().Rows[resetKeys.CurrentIndex()][m_property.ColumnIndex].Evaluate(tokenRunSpace, tableInfo.GetTableOwnerRunSpace(), tableElementRunSpace, tableElementRunSpaceAtDifferentScope, errorAtDifferentScope, -1);
         }
         if (errorAtDifferentScope && returnValue.ResultType == ExpressionResultType.Number)
         {
            double thisSum = 0;
            // Every row is entered one after another, and each fence is released before the next
            // is entered.
            for (rowToUse = 1; rowToUse <= rowListCount; rowToUse++)
            {
               using (Descriptors.RowSetFence resetKeys = ((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext().GetFencePool().RentRowSet(tokenRunSpace, tableInfo.GetTable(), tableInfo.GetTableOwnerRunSpace(), tableElementRunSpaceToUse, (Descriptors.FenceToken)(rowToUse - 1)))
               {
                  Properties2.PropertyInstance tableColumnTextToUse = tableInfo.GetTable().GetTableInfo().Rows[resetKeys.CurrentIndex()][m_property.ColumnIndex];
                  thisSum += (double)tableColumnTextToUse.Evaluate(tokenRunSpace, tableInfo.GetTableOwnerRunSpace(), tableElementRunSpace, tableElementRunSpaceAtDifferentScope, errorAtDifferentScope, -1);
               }
            }
            // The sum is divided by the row count, including rows whose value is 0.
            returnValue = (Expressions2.ExpressionValue)(thisSum / rowListCount);
         }

         ModelElements.NumericProperty tableColumn = m_property as ModelElements.NumericProperty;
         if (tableColumn != null && tableColumn.GetBaseUnitType() != Dorvetec.DorvetecEnums.UnitType.Unspecified)
         {
            returnValue = (Expressions2.ExpressionValue)ComponentExtensions.UnitConversions.FromBaseUnits(unitType, mIndex, (ComponentExtensions.ICurrencyAware)udm, (double)returnValue);
         }

         //Done, store our value
         valueStack[posVariableTable] = returnValue;	//Store return value
         return ModelHelpers.Token2.Zero;
      }

      /// <summary>
      /// Return the proper usage for this value - the property name and the keyword
      /// </summary>
      public override string ToInfixString(Func<String> popFunc, ModelHelpers.Operation pe)
      {
         return this.JoinNames(popFunc, () =>
         {
            InfixText = String.Format("{0}.{1}", m_property.Name, Expressions2.ReferenceNames.RandomValueKeyword);

            // return the	string representation of the subformula
            if (ParameterCount > 0)
            {
               return String.Format("{0}({1})", InfixText, String.Join(",", Enumerable.Reverse(ComponentExtensions.CollectionHelper.Generate(popFunc, ParameterCount))));
            }
            else
            {
               return InfixText;
            }
         });
		}

		#endregion
	}
}
