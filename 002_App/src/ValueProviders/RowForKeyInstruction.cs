/*
 * Finds the row whose key column equals a value and reports it as a 1-based number, with 0 meaning
 * no match. The key sits at the top of the value stack and the table reference just below it. The
 * result replaces the reference, and the pointer drops by one to pop the key. When the model has
 * foreign keys, the table row is turned into its position in a row list by binary search.
 */
using System;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace ValueProviders
{

   /// <summary>
   /// Returns the row of a table whose key column matches a value
   /// </summary>
   class RowForKeyInstruction : ModelHelpers.Operation, ModelHelpers.IParameterCountable
   {
      private readonly Properties2.PropertyDefinition m_keyProperty;

      public RowForKeyInstruction(Properties2.PropertyDefinition keyProperty, int binderLevel)
      {
         m_keyProperty = keyProperty;

         // The argument count is 10 times binderLevel plus 9; for example, level 2 gives 29.
         base.SetArgumentCount((10 * binderLevel) + 9);

         // A result count of -1 matches Evaluate, which consumes the key and the table reference
         // and leaves one result.
         this.SetResultCount(-1);
      }

      public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace tableElementRunSpaceAtDifferentScope, ref int instructionPointer, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int mIndex, Calendars.UnitConversions udm, bool errorAtDifferentScope, Properties.IErrorReporter errorReporter)
      {
         // The top slot holds the key value, and the slot below it holds the table reference.
         int position = instructionPointer - 1;
         Expressions2.ExpressionValue keyValue = valueStack[position];
         position--;
         Localization.ResolvedReference tableInfo = valueStack[position].GetTableRow();

         if (tableInfo?.GetTable() == null)
         {
            // When the reference is unresolved, the method returns before the pointer is moved, so
            // both slots stay as they were.
            errorReporter.ReportError(Localization.ResourceStrings.ErrorCouldNotResolveTableReference(), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
            return ModelHelpers.Token2.Zero;
         }

         // FindRowForKey gives a zero-based row index in the full table.
         int rowIndex = tableInfo.GetTable().FindRowForKey(m_keyProperty, keyValue);
         if (tableInfo.GetTable().GetModel().HasForeignKeys())
         {
            Descriptors.RunSpaceTableCache tableCache = null;
            if (tableInfo.GetPreferredTableRowReferences() != null)
            {
               tableCache = tableInfo.GetPreferredTableRowReferences().tableRowReferences;
            }
            else
            {
               App.Experiments.ModelRun modelRun = ModelHelpers.RandomStreamLocator.GetRandomStream(objectRunSpace, tokenRunSpace);
               tableCache = Descriptors.FenceLookup.FindFenceOut(tableInfo.GetTable(), objectRunSpace, tokenRunSpace, tableElementRunSpace, modelRun, Descriptors.StatisticsLevel.Level0, "RowForKey Instruction");
            }
            int[] rowIndexes = tableCache?.GetRowIndexes(tableInfo.GetTable(), objectRunSpace);
            if (rowIndexes != null)
            {
               // Array.BinarySearch needs rowIndexes in ascending order and gives the row's
               // position in the list, or a negative number when it is absent; for example, row 5
               // in {0, 3, 5, 7} gives position 2 and a result of 3, while row 4 gives -1 and a
               // result of 0.
               rowIndex = Array.BinarySearch(rowIndexes, rowIndex);
               if (rowIndex < 0)
               {
                  rowIndex = -1;
               }
            }
         }

         // The result is written over the table reference and made 1-based, so -1 becomes 0.
         valueStack[position] = (Expressions2.ExpressionValue)(double)(rowIndex + 1);
         // Moving the pointer back by one pops the key, leaving the result at the top.
         instructionPointer = instructionPointer - 1;
         return ModelHelpers.Token2.Zero;
      }

      public override bool RequiresRunSpaceToEvaluate()
      {
         return true;
      }

      public override bool MakesPropertyReference(Properties2.PropertyDefinition property)
      {
         return (object)m_keyProperty == (object)property;
      }

      public override string ToInfixString(Func<string> popFunc, ModelHelpers.Operation pe)
      {
         // popFunc supplies the text of the key argument shown inside the brackets.
         return this.JoinNames(popFunc, () => String.Format("{0}.{1}({2})", m_keyProperty.Name, Expressions2.ReferenceNames.RowForKeyKeyword, popFunc()));
      }

      public int ParameterCount { get; private set; }

      public int NumberRequiredParameters
      {
         get
         {
            return 1;
         }
      }

      public string IncrementParameterCount()
      {
         ParameterCount = ParameterCount + 1;
         // Any count above the single required parameter returns the error text; null means the
         // parameter was accepted.
         if (ParameterCount > NumberRequiredParameters)
         {
            return Localization.ResourceStrings.ErrorInvalidNumberOfParameters();
         }
         return null;
      }
   }
}
