/*
 * Provides a table function base with the table name, column name, row count and per-row numbers
 * of one state column. The row count comes from LocateRow in the table owner's run space.
 * ForEachRow walks rows 1 to that count, renting a row-set fence for each one to learn the actual
 * row index. It then reads the state value from the table's run-space collection and passes only
 * numbers to the action. The infix form uses the random row keyword, with any parameters in
 * brackets.
 */
using System;
using System.Linq;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace Resources2
{
   /// <summary>
   /// Reference to a state column of a table, evaluated row by row
   /// </summary>
   class TableColumnReference : Instructions.TableFunction
   {
      /// <summary>
      /// State variable whose SortOrder indexes the StateRunSpaces of each row's run space.
      /// </summary>
      private readonly Bindings.StateVariableDefinition m_tableColumn;

      /// <summary>
      /// Constructor
      /// </summary>
      public TableColumnReference(Bindings.StateVariableDefinition tableColumn, int binderLevel)
         : base(binderLevel)
      {
         m_tableColumn = tableColumn;
      }

      protected override string GetTableName(Localization.ResolvedReference tableInfo)
      {
         return tableInfo.GetTable().Name;
      }

      protected override string GetTableColumnName()
      {
         return m_tableColumn.Name;
      }

      protected override int RowCount(Localization.ResolvedReference tableInfo, Calendars.ExecutionContext tokenRunSpace, Storage.ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, bool errorAtDifferentScope)
      {
         // The number of rows found in the table owner's run space, for the current token and
         // element.
         return tableInfo.GetTable().LocateRow(tokenRunSpace, tableElementRunSpace, tableInfo.GetTableOwnerRunSpace());
      }

      protected override void ForEachRow(Action<double> action, Localization.ResolvedReference tableInfo, Calendars.ExecutionContext tokenRunSpace, Storage.ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, bool errorAtDifferentScope)
      {
         int rowCount = tableInfo.GetTable().LocateRow(tokenRunSpace, tableElementRunSpace, tableInfo.GetTableOwnerRunSpace());
         // The table's run-space collection sits in the owner's Behaviors at the table's position
         // in its parent's schedule helper list.
         Descriptors.RunSpaceCollection tableBinding = tableInfo.GetTableOwnerRunSpace().Behaviors[tableInfo.GetTable().Parent.GetScheduleHelper().IndexOf(tableInfo.GetTable())];
         LogExpressions.ElementRunSpace tableElementRunSpaceToUse = null;
         // The element run space is handed to the fence only when the run context sets this
         // option; otherwise null is passed.
         if (((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext().AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences()) 
         {
            tableElementRunSpaceToUse = tableElementRunSpace;
         }
         for (int rowToUse = 1; rowToUse <= rowCount; rowToUse++)
         {
            // The fence token is the zero-based position (rowToUse - 1), and CurrentIndex gives
            // the row to read; each fence is disposed before the next row.
            using (Descriptors.RowSetFence resetKeys = ((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext().GetFencePool().RentRowSet(tokenRunSpace, tableInfo.GetTable(), tableInfo.GetTableOwnerRunSpace(), tableElementRunSpaceToUse, (Descriptors.FenceToken)(rowToUse - 1)))
            {
               Expressions2.ExpressionValue theValue = tableBinding.GetRunSpace(resetKeys.CurrentIndex()).StateRunSpaces[m_tableColumn.SortOrder].ExpressionValue;
               // Values that are not numbers are skipped, so the action can run fewer times than
               // rowCount.
               if (theValue.ResultType == ExpressionResultType.Number)
               {
                  action(theValue.GetNumber());
               }
            }
         }
      }

      public override bool MakesStateReference(Bindings.StateVariableDefinition smStateElement)
      {
         // Compared by reference, so only this exact definition object matches.
         return (object)this.m_tableColumn == (object)smStateElement;
      }

      public override string ToInfixString(Func<String> popFunc, ModelHelpers.Operation pe)
      {
         return this.JoinNames(popFunc, () =>
         {
            InfixText = String.Format("{0}.{1}", m_tableColumn.Name, Expressions2.ReferenceNames.RandomRowKeyword);
            // return the	string representation of the subformula
            if (ParameterCount > 0)
            {
               // The popped parameter texts are reversed before they are joined with commas, so
               // they appear in the opposite order to popping.
               return String.Format("{0}({1})", InfixText, String.Join(",", Enumerable.Reverse(ComponentExtensions.CollectionHelper.Generate(popFunc, ParameterCount))));
            }
            else
            {
               return InfixText;
            }
         });
      }
   }
}
