using System;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using ChoiceArgument = Tables.ChoiceArgument;

namespace ValueProviders
{

   /// <summary>
   /// Current row of the time-indexed table referenced by a table property
   /// </summary>
   class TableIndexInstruction : ModelHelpers.Operation
   {
      private readonly Tables.TableDefinition2 m_tableProperty;

      /// <summary>
      /// Argument count is ten per binder level plus nine, the same scheme as the other table
      /// instructions.
      /// </summary>
      public TableIndexInstruction(Tables.TableDefinition2 tablePropertyName, int binderLevel)
      {
         m_tableProperty = tablePropertyName;

         base.SetArgumentCount((10 * binderLevel) + 9);

         base.SetResultCount(0);
      }

      public override ModelHelpers.Token2 Evaluate(Storage.ObjectRunSpace objectRunSpace, Calendars.ExecutionContext tokenRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, LogExpressions.ElementRunSpace tableElementRunSpaceAtDifferentScope, ref int instructionPointer, Expressions2.ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int mIndex, Calendars.UnitConversions udm, bool errorAtDifferentScope, Properties.IErrorReporter errorReporter)
      {
         int posVariableTable = instructionPointer - 1; // This is where the variable should be positioned NOW (it should be the first object on the Stack)

         //Mark my position to use to place the result
         int posStand = posVariableTable;

         // The stack slot holds an element whose table property is resolved to find the
         // time-indexed table.
         LogExpressions.ElementRunSpace runSpace = valueStack[posVariableTable].GetElement();
         if (runSpace != null)
         {
            // The table property is read at the column index of the table definition, and the
            // choice argument is resolved against the current token and the element's parent.
            Descriptors.ItemReference tableReference = ((Tables.ChoiceArgument)runSpace.ElementDefinition.PropertyValues[m_tableProperty.ColumnIndex]).ResolveItem(tokenRunSpace, runSpace.ParentRunSpace ?? runSpace as Storage.ObjectRunSpace);
            if (tableReference.Group != null)
            {
               if (!tableReference.Group.TimeIndexed)
               {
                  errorReporter.ReportError(String.Format(Localization.ResourceStrings.ErrorInvalidTimeIndexedTableFunction(), tableReference.Group.Name, Expressions2.ReferenceNames.TimeIndexedRowKeyword), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
                  // A table that is not time-indexed stores 0 in the element's slot without
                  // advancing the pointer.
                  valueStack[posStand] = new Expressions2.ExpressionValue(0d);
                  return ModelHelpers.Token2.Zero;
               }
               
               int index = tableReference.Group.GetIntervalIndex(objectRunSpace, tokenRunSpace, tableElementRunSpace, udm);

               // During placement or selection only, a missing current row (-1) counts as the
               // first row.
               if (objectRunSpace != null && ((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext()?.TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows() == true && tableReference.Group.TimeIndexed && index == -1)
               {
                  index = 0;
               }

               //Store the return index and DON'T increment the instr pointer
               valueStack[posStand] = (Expressions2.ExpressionValue)(double)(index + 1);
            }
            else
            {
               //The resolved reference does NOT have a valid table
               errorReporter.ReportError("Invalid table reference", tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
            }
         }
         else
         {
            // could not resolve
            errorReporter.ReportError(Localization.ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), tokenRunSpace, objectRunSpace, tableElementRunSpaceAtDifferentScope);
         }

         return ModelHelpers.Token2.Zero;
      }

      /// <summary>
      /// Always requires RunSpace for evaluation
      /// </summary>
      public override bool RequiresRunSpaceToEvaluate()
      {
         return true;
      }

      /// <summary>
      /// GET INFIX STRING
      /// </summary>
      public override string ToInfixString(Func<String> popFunc, ModelHelpers.Operation pe)
      {
         return this.JoinNames(popFunc, () => GetInfixString());
      }

      private string GetInfixString()
      {
         return String.Format("{0}.{1}", m_tableProperty.Name, Expressions2.ReferenceNames.TimeIndexedRowKeyword);
      }
   }
}
