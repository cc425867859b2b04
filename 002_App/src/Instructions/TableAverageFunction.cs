using System;
using System.Linq;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace Instructions
{

   /// <summary>
   /// Value of a table column at a random row, or the column average
   /// </summary>
   class TableAverageFunction : ValueProviders.ParameterizedNode
   {
      /// <summary>
      /// Column read at a random row; when errorAtDifferentScope is set and the value is numeric,
      /// the result is the column average instead.
      /// </summary>
      private readonly Properties2.PropertyDefinition m_property;
      /// <summary>
      /// Constructor
      /// </summary>
      public TableAverageFunction(Properties2.PropertyDefinition parameterName, int binderLevel) : base(binderLevel)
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
         // Accepts at most one parameter, the random stream index; a second one yields an error
         // message.
         CurrentParameterCount++;

         if (CurrentParameterCount > 1)
         {
            return Localization.ResourceStrings.ErrorInvalidNumberOfParameters();
         }
         // Once the parameter is accepted, the result count changes to -1.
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
            // The optional stream index is popped first so that the pointer then lands above the
            // table reference. A negative index is reported but still used.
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
         int rowCount = tableInfo.GetTable().GetTableInfo().Rows.Count;
         // This check uses the raw row count of the table data, ignoring any row view.
         if (rowCount == 0)
         {
            errorReporter.ReportError(String.Format(Localization.ResourceStrings.ErrorTableOrRepeatGroupFunctionUnableToFindARowIndex(), m_property.Name, Expressions2.ReferenceNames.RandomValueKeyword, tableInfo.GetTable().Name), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
            return ModelHelpers.Token2.Zero;
         }

         // Sampling over (0, rowCount] and taking the ceiling gives a one-based row; for example,
         // 2.3 picks row 3 of 5.
         int rowToUse = (int)Math.Ceiling(((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext().EventRegistry().GetStream(streamIndex).Uniform(0d, (double)rowCount, errorAtDifferentScope));

         Expressions2.ExpressionValue returnValue = (Expressions2.ExpressionValue)tableInfo.GetTable().GetTableInfo().Rows[rowToUse - 1][m_property.ColumnIndex].Evaluate(tokenRunSpace, objectRunSpace, tableElementRunSpace, tableElementRunSpaceAtDifferentScope, errorAtDifferentScope, -1);
         // Averaging divides by every row, e.g. values 2, 4 and 9 give 5.
         if (errorAtDifferentScope && returnValue.ResultType == ExpressionResultType.Number)
         {
            double thisSum = 0;
            for (rowToUse = 1; rowToUse <= rowCount; rowToUse++)
            {
               Properties2.PropertyInstance tableColumnTextToUse = tableInfo.GetTable().GetTableInfo().Rows[rowToUse - 1][m_property.ColumnIndex];
               thisSum += (double)tableColumnTextToUse.Evaluate(tokenRunSpace, objectRunSpace, tableElementRunSpace, tableElementRunSpaceAtDifferentScope, errorAtDifferentScope, -1);
            }
            returnValue = (Expressions2.ExpressionValue)(thisSum / rowCount);
         }

         ModelElements.NumericProperty tableColumn = m_property as ModelElements.NumericProperty;
         // Only columns with a unit type are converted out of base units.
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
