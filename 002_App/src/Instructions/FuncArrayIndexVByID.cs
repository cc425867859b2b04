/*
 * Two stack instructions that work on table references. The first takes a table reference from the
 * value stack, plus an optional stream number pushed above it. It picks a row at random from that
 * stream and reads the state variable's value in that row. When expected values are requested and
 * the value is numeric, it uses the mean over all rows instead. It then converts the result from
 * base units and writes it over the table slot. The second turns a column name and a table
 * reference into a 1-based column number. Both report problems through the error reporter, and
 * every Evaluate returns Token2.Zero.
 */
using ModelHelpers;
using Calendars;
using Expressions2;
using Xml;
using Localization;
using Descriptors;
using Properties;
using ValueProviders;
using Hosting;
using Storage;
using Bindings;
using ComponentExtensions;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using System;
using System.Linq;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Instructions
{
  class AverageColumnInstruction : ParameterizedNode
  {
    /// <summary>
    /// State variable read in each row: its SortOrder indexes a row's StateRunSpaces, and its unit
    /// type decides whether the result is converted.
    /// </summary>
    private readonly StateVariableDefinition stateVariable;

    public AverageColumnInstruction(StateVariableDefinition stateVariable, int argumentCount)
      : base(argumentCount)
    {
      this.stateVariable = stateVariable;
      // With no parameter the result replaces the table reference in place, so the stack depth
      // does not change.
      this.SetResultCount(0);
    }

    public override string IncrementParameterCount()
    {
      // The first parameter is a stream number, which the instruction consumes as well, so the net
      // result count drops to -1. A second parameter is still counted but rejected with an error.
      this.CurrentParameterCount = this.CurrentParameterCount + 1;
      if (this.CurrentParameterCount > 1)
        return ResourceStrings.ErrorInvalidNumberOfParameters();
      this.SetResultCount(-1);
      return (string) null;
    }

    public override bool MakesStateReference(StateVariableDefinition state) => this.stateVariable == state;

    public override Token2 Evaluate(
      ObjectRunSpace objectRunSpace,
      ExecutionContext context,
      LogExpressions.ElementRunSpace processRunSpace,
      LogExpressions.ElementRunSpace elementRunSpace,
      ref int stackIndex,
      ExpressionValue[] valueStack,
      DorvetecEnums.UnitType unitType,
      int unitIndex,
      Calendars.UnitConversions conversions,
      bool useExpectedValue,
      IErrorReporter errorReporter)
    {
      ExpressionValue value = ExpressionValue.Any;
      int streamNumber = 0;
      if (this.ParameterCount == 1)
      {
        // The stream number sits above the table reference. Popping it first leaves the table at
        // stackIndex - 1 for the code below.
        int streamIndex = stackIndex - 1;
        stackIndex = streamIndex;
        // The cast truncates toward zero, so a stream operand of 2.7 selects stream 2.
        streamNumber = (int) (double) valueStack[streamIndex];
        if (streamNumber < 0)
          errorReporter.ReportError(string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), (object) streamNumber), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
      }
      int tableIndex = stackIndex - 1;
      ResolvedReference reference = valueStack[tableIndex].GetTableRow();
      // The table, the table's owner run space and the reference itself are all dereferenced
      // later, so any one missing stops evaluation here.
      if (reference == null || reference.GetTable() == null || reference.GetTableOwnerRunSpace() == null)
      {
        errorReporter.ReportError(ResourceStrings.ErrorCouldNotResolveTableReference(), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
        return Token2.Zero;
      }
      // rowCount serves three uses: the upper bound of the random draw, the bound of the averaging
      // loop and the divisor of the mean.
      int rowCount = reference.GetTable().LocateRow(context, processRunSpace, reference.GetTableOwnerRunSpace());
      // A table with no rows is reported and evaluation stops without drawing or entering a row.
      if (rowCount == 0)
      {
        errorReporter.ReportError(string.Format(ResourceStrings.ErrorTableOrRepeatGroupFunctionUnableToFindARowIndex(), (object) (reference.GetTable().Name + "." + this.stateVariable.Name), (object) ReferenceNames.RandomValueKeyword, (object) reference.GetTable().Name), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
        return Token2.Zero;
      }
      // A draw between 0 and rowCount is rounded up to a 1-based row number. For example, with 4
      // rows a draw of 2.3 gives row 3, which becomes zero-based fence token 2 below.
      // useExpectedValue is passed on to the stream as well.
      int rowNumber = (int) Math.Ceiling(objectRunSpace.GetRunContext().EventRegistry().GetStream(streamNumber).Uniform(0.0, (double) rowCount, useExpectedValue));
      if (reference.GetTableOwnerRunSpace().Behaviors == null)
      {
        errorReporter.ReportError(ResourceStrings.ErrorCouldNotResolveTableReference(), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
        return Token2.Zero;
      }
      // The owner's Behaviors, indexed by the table's build state, holds the per-row run spaces
      // that CurrentIndex later selects from.
      RunSpaceCollection rowRunSpaces = reference.GetTableOwnerRunSpace().Behaviors[reference.GetTable().GetBuildState()];
      ElementRunSpace state = (ElementRunSpace) null;
      // The process run space is passed to the fence as parent state only when the run context
      // asks for property parent table references; otherwise null is passed.
      if (objectRunSpace.GetRunContext().AlwaysUsePropertyParentTableReferences())
        state = processRunSpace;
      // The rented fence positions the table on the chosen row while the value is read. The using
      // block returns it to the pool before the averaging loop rents fences of its own.
      using (RowSetFence fence = objectRunSpace.GetRunContext().GetFencePool().RentRowSet(context, reference.GetTable(), reference.GetTableOwnerRunSpace(), state, (FenceToken) (rowNumber - 1)))
        value = rowRunSpaces.GetRunSpace(fence.CurrentIndex()).StateRunSpaces[this.stateVariable.SortOrder].ExpressionValue;
      // Only numeric values are averaged; any other type keeps the value from the randomly drawn
      // row. The loop reuses rowNumber, running from 1 to rowCount and passing zero-based tokens.
      if (useExpectedValue && value.ResultType == ExpressionResultType.Number)
      {
        double total = 0.0;
        for (rowNumber = 1; rowNumber <= rowCount; ++rowNumber)
        {
          using (RowSetFence fence = objectRunSpace.GetRunContext().GetFencePool().RentRowSet(context, reference.GetTable(), reference.GetTableOwnerRunSpace(), state, (FenceToken) (rowNumber - 1)))
          {
            StateInstance stateInstance = rowRunSpaces.GetRunSpace(fence.CurrentIndex()).StateRunSpaces[this.stateVariable.SortOrder];
            total += stateInstance.ExpressionValue.GetNumber();
          }
        }
        // A plain arithmetic mean: rows 2, 4 and 9 give 15 / 3 = 5.
        value = (ExpressionValue) (total / (double) rowCount);
      }
      // Conversion runs after averaging, so the mean is computed in base units and converted once.
      if (value.ResultType == ExpressionResultType.Number)
        value = (ExpressionValue) this.ConvertFromBaseUnits(value.GetNumber(), unitType, unitIndex, conversions);
      // The result overwrites the table reference. stackIndex already points just above that slot,
      // so the instruction leaves exactly one value.
      valueStack[tableIndex] = value;
      return Token2.Zero;
    }

    private double ConvertFromBaseUnits(double value, DorvetecEnums.UnitType unitType, int unitIndex, Calendars.UnitConversions conversions)
    {
      // The value is returned unchanged when there is no state variable or its unit type for
      // parameter -1 is Unspecified.
      if (this.stateVariable != null && this.stateVariable.GetUnitTypeForParameter(-1) != DorvetecEnums.UnitType.Unspecified)
        value = ComponentExtensions.UnitConversions.FromBaseUnits(unitType, unitIndex, (ICurrencyAware) conversions, value);
      return value;
    }

    public override string ToInfixString(System.Func<string> popFunc, Operation operation)
    {
      return this.JoinNames(popFunc, (System.Func<string>) (() =>
      {
        this.InfixText = string.Format("{0}.{1}", (object) this.stateVariable.Name, (object) ReferenceNames.RandomValueKeyword);
        // The text is the state name followed by the random-value keyword. popFunc yields operands
        // from the top of the stack down, so the generated list is reversed to restore source
        // order inside the parentheses.
        return this.ParameterCount <= 0 ? this.InfixText : string.Format("{0}({1})", (object) this.InfixText, (object) string.Join(",", ((System.Collections.Generic.IEnumerable<string>) CollectionHelper.Generate<string>((System.Func<string>) (() => popFunc()), this.ParameterCount)).Reverse<string>()));
      }));
    }
  }

  internal class LookupByNameInstruction : ParameterizedNode
  {
    public LookupByNameInstruction(int argumentCount)
      : base(argumentCount)
    {
      // Exactly one parameter, the column name, is required. The result count is -1 because the
      // name and the table are consumed and one value is left.
      this.RequiredParameterCount = 1;
      this.SetResultCount(-1);
    }

    public override Token2 Evaluate(
      ObjectRunSpace objectRunSpace,
      ExecutionContext context,
      LogExpressions.ElementRunSpace processRunSpace,
      LogExpressions.ElementRunSpace elementRunSpace,
      ref int stackIndex,
      ExpressionValue[] valueStack,
      DorvetecEnums.UnitType unitType,
      int unitIndex,
      Calendars.UnitConversions conversions,
      bool useExpectedValue,
      IErrorReporter errorReporter)
    {
      // The column name is on top of the stack, with the table reference directly beneath it.
      ExpressionValue nameValue = valueStack[stackIndex - 1];
      ResolvedReference reference = valueStack[stackIndex - 2].GetTableRow();
      if (reference?.GetTable() == null)
      {
        errorReporter.ReportError(ResourceStrings.ErrorCouldNotResolveTableReference(), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
        return Token2.Zero;
      }
      string error;
      // A null string is looked up as an empty name.
      int columnIndex = reference.GetTable().GetColumnIndex(nameValue.GetString() ?? string.Empty, out error);
      // A lookup error is reported, but the returned index is still converted and written.
      if (error != null)
        errorReporter.ReportError(error, context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
      // The zero-based column index becomes 1-based; a column at index 2 yields 3. Writing into
      // the lower slot and then decrementing stackIndex nets one popped slot.
      valueStack[stackIndex - 2] = (ExpressionValue) (double) (columnIndex + 1);
      stackIndex = stackIndex - 1;
      return Token2.Zero;
    }

    public override bool RequiresRunSpaceToEvaluate() => true;

    public override string ToInfixString(System.Func<string> popFunc, Operation operation) => this.JoinNames(popFunc, (System.Func<string>) (() => ReferenceNames.ColumnForNameKeyword + "(" + popFunc() + ")"));
  }
}
