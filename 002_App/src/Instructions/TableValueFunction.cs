/*
 * Reads one column of a time-indexed table at the row for the current time, and puts that cell's
 * value in place of the table reference at the top of the value stack. Evaluate resolves the table
 * from that slot and asks the table for its interval index. When the model has foreign keys, it
 * maps that index through a row list. It then evaluates the cell in the table owner's run space
 * and converts numeric columns from base units. The instruction pointer is never moved, so the
 * stack keeps its depth.
 */
using System;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace Instructions
{

   /// <summary>
   /// Value of a table column at the current row of a time-indexed table
   /// </summary>
   class TableValueFunction : ValueProviders.ParameterizedNode
   {
      /// <summary>
      /// Column to read: its ColumnIndex picks the cell in each row, and its Name appears in error
      /// text and in the infix form.
      /// </summary>
      private readonly Properties2.PropertyDefinition m_property;

      /// <summary>
      /// Constructor
      /// </summary>
      public TableValueFunction(Properties2.PropertyDefinition parameterName, int binderLevel) : base(binderLevel)
      {
         m_property = parameterName;

         // A result count of 0 matches Evaluate, which writes the value over the table reference
         // without moving the pointer.
         base.SetResultCount(0);
      }
      #region Override Interface In Paramters

      /// <summary>
      /// Evaluate method, will associate the property name to the bound value on the stack
      /// </summary>
      public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace tableElementRunSpaceAtDifferentScope, ref int instructionPointer, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int mIndex, Calendars.UnitConversions udm, bool errorAtDifferentScope, Properties.IErrorReporter errorReporter)
      {
         int posVariableTable = instructionPointer - 1; // This is where the variable should be positioned NOW (it should be the first object on the Stack)
         Localization.ResolvedReference tableInfo = valueStack[posVariableTable].GetTableRow();

         // An unresolved reference or table is reported, and the method returns without writing,
         // so the slot still holds the reference.
         if (tableInfo?.GetTable() == null)
         {
            errorReporter.ReportError(Localization.ResourceStrings.ErrorCouldNotResolveTableReference(), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
            return ModelHelpers.Token2.Zero;
         }

         // This report does not end evaluation; the interval index is still looked up for a table
         // that is not time-indexed.
         if (!tableInfo.GetTable().TimeIndexed)
         {
            errorReporter.ReportError(String.Format(Localization.ResourceStrings.ErrorInvalidTimeIndexedTableFunction(), tableInfo.GetTable().Name, m_property.Name + "." + Expressions2.ReferenceNames.TimeIndexedValueKeyword), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
         }

         // The interval index is a zero-based row for the current time, found in the table owner's
         // run space; a negative value means no row applies.
         int rowIndex = tableInfo.GetTable().GetIntervalIndex(tableInfo.GetTableOwnerRunSpace(), tokenRunSpace, tableElementRunSpace, udm);
         // A negative row is reported and ends the evaluation.
         if (rowIndex < 0)
         {
            errorReporter.ReportError(String.Format(Localization.ResourceStrings.ErrorTableOrRepeatGroupFunctionUnableToFindARowIndex(), tableInfo.GetTable().Name + "." + m_property.Name, Expressions2.ReferenceNames.TimeIndexedValueKeyword, tableInfo.GetTable().Name), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
            return ModelHelpers.Token2.Zero;
         }

         // With foreign keys, the interval index counts positions in a row list, so it is mapped
         // to the table's own row through the cache's index array; for example, index 2 with {0,
         // 3, 5, 7} reads row 5.
         if (tableInfo.GetTable().GetModel().HasForeignKeys())
         {
            Descriptors.RunSpaceTableCache tableCache = null;
            // Preferred row references are used when present; otherwise a cache is looked up for
            // the current model run.
            if (tableInfo.GetPreferredTableRowReferences() != null)
            {
               tableCache = tableInfo.GetPreferredTableRowReferences().tableRowReferences;
            }
            else
            {
               App.Experiments.ModelRun modelRun = ModelHelpers.RandomStreamLocator.GetRandomStream(objectRunSpace, tokenRunSpace);
               tableCache = Descriptors.FenceLookup.FindFenceOut(tableInfo.GetTable(), objectRunSpace, tokenRunSpace, tableElementRunSpace, modelRun, Descriptors.StatisticsLevel.Level0, "Do");
            }
            int[] rowIndexes = tableCache?.GetRowIndexes(tableInfo.GetTable(), objectRunSpace);
            // With no cache or no index array, the interval index is used unmapped.
            if (rowIndexes != null)
            {
               rowIndex = rowIndexes[rowIndex];
            }
         }

         // The cell is evaluated in the table owner's run space, not in objectRunSpace.
         Expressions2.ExpressionValue returnValue = (Expressions2.ExpressionValue)tableInfo.GetTable().GetTableInfo().Rows[rowIndex][m_property.ColumnIndex].Evaluate(tokenRunSpace, tableInfo.GetTableOwnerRunSpace(), tableElementRunSpace, tableElementRunSpaceAtDifferentScope, errorAtDifferentScope, -1);

         ModelElements.NumericProperty tableColumn = m_property as ModelElements.NumericProperty;
         // Only numeric columns with a unit type are converted, from base units into the caller's
         // unitType and mIndex; every other value is stored as evaluated.
         if (tableColumn != null && tableColumn.GetBaseUnitType() != Dorvetec.DorvetecEnums.UnitType.Unspecified)
         {
            returnValue = (Expressions2.ExpressionValue)ComponentExtensions.UnitConversions.FromBaseUnits(unitType, mIndex, (ComponentExtensions.ICurrencyAware)udm, (double)returnValue);
         }

         //Done, store our value
         valueStack[posVariableTable] = returnValue;	//Store return value
         return ModelHelpers.Token2.Zero;
      }

      /// <summary>
      /// Need the run space to find the current row
      /// </summary>
      public override bool RequiresRunSpaceToEvaluate()
      {
         // The row depends on the current time of the run space, so a run space is needed to
         // evaluate.
         return true;
      }

      /// <summary>
      /// Return the proper usage for this value - the property name and the keyword
      /// </summary>
      public override string ToInfixString(Func<String> popFunc, ModelHelpers.Operation pe)
      {
         return this.JoinNames(popFunc, new Func<string>(this.GetInfixString));
      }

      private string GetInfixString()
      {
         return String.Format("{0}.{1}", m_property.Name, Expressions2.ReferenceNames.TimeIndexedValueKeyword);
      }

		#endregion
	}
}
