/*
 * Stack-machine instructions that resolve references while an expression runs. These cover rows of
 * bound tables, object, token and context run spaces, transfer-point node slots, lists, task
 * schedules and model elements, with optional agent indexing. Each Evaluate reads its operands
 * just below stackIndex. It then either overwrites the lowest consumed slot or pushes a new slot,
 * and adjusts stackIndex to match. Problems go to the error reporter, and every Evaluate returns
 * Token2.Zero. Most of them still leave a placeholder value so the stack keeps its expected depth.
 * IncrementParameterCount is called once per optional bracket or call parameter and adjusts the
 * result count to the extra operand consumed. ToInfixString rebuilds the source text through
 * popFunc.
 */
using System;
using System.Linq;
using ModelHelpers;
using Calendars;
using Expressions2;
using Xml;
using Localization;
using Descriptors;
using Properties;
using ValueProviders;
using Hosting;
using ModelElements;
using Resources2;
using Storage;
using Textures;
using Bindings;
using Nodes;
using Constraints;
using PropertyGrid;
using DataTable2;
using App.Experiments;
using Support;
using Schedules;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using Dorvetec.DorvetecEnums;
using BoundTable = Tables.BoundTable;
using ExecutionContext = Calendars.ExecutionContext;
using Token2 = ModelHelpers.Token2;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using TokenRunSpace2 = Definitions.TokenRunSpace2;
using TokenDefinition = Definitions.TokenDefinition;

namespace ValueProviders
{
  /// <summary>
  /// Turns a key value and a table reference into a 1-based row number for the state variable
  /// keyState, where 0 means no row was found.
  /// </summary>
  internal class RowForKeyInstruction2 : Operation, IParameterCountable
  {
    private readonly StateVariableDefinition keyState;
    private int parameterCount;

    public RowForKeyInstruction2(StateVariableDefinition keyState, int argumentCount)
    {
      this.keyState = keyState;
      this.SetArgumentCount(10 * argumentCount + 9);
      // With no parameter the instruction leaves the stack depth unchanged; each parameter counted
      // by IncrementParameterCount lowers the result count by one.
      this.SetResultCount(0);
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
      UnitConversions conversions,
      bool useExpectedValue,
      IErrorReporter errorReporter)
    {
      // The key is on top of the stack, with the table reference directly beneath it.
      int keyIndex = stackIndex - 1;
      ExpressionValue keyValue = valueStack[keyIndex];
      int tableIndex = keyIndex - 1;
      ResolvedReference reference = valueStack[tableIndex].GetTableRow();
      if (reference == null || reference.GetTable() == null || reference.GetTableOwnerRunSpace() == null)
      {
        errorReporter.ReportError(ResourceStrings.ErrorCouldNotResolveTableReference(), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
        return Token2.Zero;
      }
      // The table maps the key to an absolute row index through keyState, using the owner's run
      // space.
      int rowIndex = reference.GetTable().GetIntervalIndexFor(reference.GetTableOwnerRunSpace(), this.keyState, keyValue);
      // When the model has foreign keys, the absolute index is turned into a position among the
      // rows related to the current context.
      if (reference.GetTable().GetModel().HasForeignKeys())
      {
        RunSpaceTableCache tableCache = (RunSpaceTableCache) null;
        // The reference's preferred row references take precedence. A fence lookup through the
        // run's random stream is used only when there are none.
        if (reference.GetPreferredTableRowReferences() != null)
          tableCache = reference.GetPreferredTableRowReferences().tableRowReferences;
        else
          tableCache = FenceLookup.FindFenceOut(reference.GetTable(), objectRunSpace, context, processRunSpace, RandomStreamLocator.GetRandomStream((ObjectRunSpace) objectRunSpace, context), StatisticsLevel.Level0, "State RowForKey Instruction");
        int[] rowIndexes = tableCache?.GetRowIndexes(reference.GetTable(), objectRunSpace);
        if (rowIndexes != null)
        {
          // Array.BinarySearch needs rowIndexes in ascending order. With rowIndexes [3, 7, 12],
          // absolute row 7 becomes position 1. A row that is absent gives a negative result, which
          // is folded to -1.
          rowIndex = Array.BinarySearch<int>(rowIndexes, rowIndex);
          if (rowIndex < 0)
            rowIndex = -1;
        }
      }
      // Converted to 1-based, -1 becomes 0 for no row. The result overwrites the table slot, and
      // the key slot is popped.
      valueStack[tableIndex] = (ExpressionValue) (double) (rowIndex + 1);
      stackIndex = stackIndex - 1;
      return Token2.Zero;
    }

    public override bool RequiresRunSpaceToEvaluate() => true;

    public override bool MakesStateReference(StateVariableDefinition state) => this.keyState == state;

    public override string ToInfixString(System.Func<string> popFunc, Operation operation) => this.JoinNames(popFunc, (System.Func<string>) (() => string.Format("{0}.{1}({2})", (object) this.keyState.Name, (object) ReferenceNames.RowForKeyKeyword, (object) popFunc())));

    public int ParameterCount => this.parameterCount;

    private void SetParameterCount(int count) => this.parameterCount = count;

    public int NumberRequiredParameters => 1;

    public string IncrementParameterCount()
    {
      // The result count drops on every call, even one that is rejected. The rejection happens
      // once more than NumberRequiredParameters parameters have been counted.
      this.SetResultCount(this.ResultCount - 1);
      int count = this.ParameterCount;
      this.SetParameterCount(count + 1);
      if (this.ParameterCount > this.NumberRequiredParameters)
        return ResourceStrings.ErrorInvalidNumberOfParameters();
      return (string) null;
    }
  }

  /// <summary>
  /// Pushes the run space that matches objectDefinition for the given keyword. It checks a transfer
  /// node's input context and a token's parent override before the element itself.
  /// </summary>
  internal class ObjectReferenceInstruction : Operation
  {
    private readonly Storage.ObjectDefinition objectDefinition;
    /// <summary>
    /// Computed once in the constructor. Transfer-node redirection is tried only when the
    /// referenced definition is not a node object.
    /// </summary>
    private readonly bool isNodeDefinition;
    private readonly string keyword;
    private readonly IDefinitionLookup definitionLookup;

    public ObjectReferenceInstruction(Storage.ObjectDefinition objectDefinition, string keyword, IDefinitionLookup definitionLookup, int argumentCount)
    {
      this.objectDefinition = objectDefinition;
      this.isNodeDefinition = objectDefinition is NodeObject;
      this.keyword = keyword;
      this.definitionLookup = definitionLookup;
      this.SetArgumentCount(10 * argumentCount);
      this.SetResultCount(1);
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
      UnitConversions conversions,
      bool useExpectedValue,
      IErrorReporter errorReporter)
    {
      // With no element a null element value is still pushed, so the stack gains exactly one slot
      // as the result count promises.
      if (elementRunSpace == null)
      {
        errorReporter.ReportError(string.Format(ResourceStrings.ErrorRuntimeReferenceNullOrInvalidKeywordReferenceException(), (object) this.keyword), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
        valueStack[stackIndex++] = new ExpressionValue((ElementRunSpace) null);
        return Token2.Zero;
      }
      string requiredTypes = (string) null;
      // A transfer node referencing a non-node type can stand in for the object arriving at its
      // input.
      if (elementRunSpace is TransferNode transferNode && !this.isNodeDefinition)
      {
        ModelRun run = RandomStreamLocator.GetRandomStream(objectRunSpace, context);
        // When there is no run, or the run does not require foreign nodes to be associated, the
        // input context is used only if it matches quietly. Otherwise evaluation falls through and
        // tests the transfer node itself.
        if (run == null || !run.EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodes())
        {
          if (transferNode.GetNodeInput() != null && DefinitionMatcher.IsDefinitionMatchWithReport((ElementRunSpace) transferNode.GetNodeInput().GetContext(), (ElementDefinition) this.objectDefinition, false, ref requiredTypes))
          {
            valueStack[stackIndex++] = new ExpressionValue((ElementRunSpace) transferNode.GetNodeInput().GetContext());
            return Token2.Zero;
          }
        }
        else if (transferNode.GetNodeInput() == null || transferNode.GetNodeInput().GetContext() == null)
          errorReporter.ReportError(string.Format(ResourceStrings.ErrorRuntimeReferenceNullOrInvalidKeywordReferenceException(), (object) this.keyword), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
        else
          elementRunSpace = transferNode.GetNodeInput().GetContext();
      }
      // A token's parent override is tried before the element itself and is pushed when it
      // matches.
      if (elementRunSpace is TokenRunSpace2 token && DefinitionMatcher.IsDefinitionMatchWithReport((ElementRunSpace) token.ParentOverride, (ElementDefinition) this.objectDefinition, false, ref requiredTypes))
      {
        valueStack[stackIndex++] = new ExpressionValue((ElementRunSpace) token.ParentOverride);
        return Token2.Zero;
      }
      // This last check runs with reporting on, so a failure leaves the mismatch message in
      // requiredTypes for the error below.
      if (DefinitionMatcher.IsDefinitionMatchWithReport(elementRunSpace, (ElementDefinition) this.objectDefinition, true, ref requiredTypes))
        valueStack[stackIndex++] = new ExpressionValue(elementRunSpace);
      else
      {
        errorReporter.ReportError(requiredTypes, context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
        // ElementValue is pushed as the placeholder result after the mismatch is reported.
        valueStack[stackIndex++] = ExpressionValue.ElementValue;
      }
      return Token2.Zero;
    }

    public override bool MakesObjectDefinitionReference(Storage.ObjectDefinition definition) => this.objectDefinition == definition;

    public override void CollectReferencedObjects(IReferenceCollector collector) => collector.ObjectReferenced(this.objectDefinition);

    public override bool RequiresRunSpaceToEvaluate() => true;

    public override Operand Scope => Operand.FromSource((ElementDefinition) this.objectDefinition);

    /// <summary>
    /// Renders the keyword and the definition's reference name joined by a dot.
    /// </summary>
    public override string ToInfixString(System.Func<string> popFunc, Operation operation) => string.Format("{0}.{1}", (object) this.keyword, (object) this.definitionLookup.GetReferenceNameForDefinition(this.objectDefinition));
  }

  /// <summary>
  /// Pushes the execution context as a token run space after checking that the token is of
  /// tokenDefinition.
  /// </summary>
  internal class TokenReferenceInstruction : Operation
  {
    private readonly Definitions.TokenDefinition tokenDefinition;

    public TokenReferenceInstruction(Definitions.TokenDefinition tokenDefinition, int argumentCount)
    {
      this.tokenDefinition = tokenDefinition;
      this.SetArgumentCount(10 * argumentCount);
      this.SetResultCount(1);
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
      UnitConversions conversions,
      bool useExpectedValue,
      IErrorReporter errorReporter)
    {
      TokenRunSpace2 token = context as TokenRunSpace2;
      // && binds tighter than ||. The error fires when there is no token or no Context, or when
      // the token's definition differs and tokenDefinition is not the definition registered for
      // its Context.
      if (token == null || this.tokenDefinition.Context == null || token.MyElementInstance.definition != this.tokenDefinition && this.tokenDefinition != TokenDefinition.GetDefinition(this.tokenDefinition.Context))
        errorReporter.ReportError(ResourceStrings.RuntimeErrorInvalidTokenType(), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
      // The token is pushed even after an error, and can be null, so the stack always grows by
      // one.
      valueStack[stackIndex++] = new ExpressionValue((ElementRunSpace) token);
      return Token2.Zero;
    }

    public override bool MakesTokenDefinitionReference(Definitions.TokenDefinition definition) => this.tokenDefinition == definition;

    public override bool RequiresRunSpaceToEvaluate() => true;

    public override Operand Scope => Operand.FromSource((ElementDefinition) this.tokenDefinition);

    public override string ToInfixString(System.Func<string> popFunc, Operation operation) => this.tokenDefinition.Name;
  }

  /// <summary>
  /// Pushes the run space of a table row. The row is either given as a 1-based index parameter or,
  /// with no parameter, resolved as the table's active row.
  /// </summary>
  internal class LoadTableRowInstruction : Operation, IParameterCountable
  {
    private readonly BoundTable table;
    /// <summary>
    /// A non-null qualifier makes the row mapping use the element's own row references and prefixes
    /// the infix text. With null, references come from a fence lookup.
    /// </summary>
    private readonly string qualifier;
    private int parameterCount;

    public LoadTableRowInstruction(BoundTable table, string qualifier, int argumentCount)
    {
      this.table = table;
      this.qualifier = qualifier;
      this.SetArgumentCount(10 * argumentCount + 9);
      this.SetResultCount(1);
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
      UnitConversions conversions,
      bool useExpectedValue,
      IErrorReporter errorReporter)
    {
      // With an index parameter the result overwrites the index slot. Without one it is written at
      // the current stackIndex, which the else branch then advances.
      int indexPosition = stackIndex - 1;
      int resultIndex = stackIndex;
      int rowIndex = -1;
      if (this.parameterCount == 1)
      {
        BoundTable.TraceResolution(context, processRunSpace, ((ElementRunSpace)objectRunSpace).GetRunContext(), this.table.Name, false, "LoadTableRow Instruction Trace");
        // The operand is truncated and shifted to zero-based, so [3] becomes position 2.
        rowIndex = (int) valueStack[indexPosition].GetNumber();
        --rowIndex;
        --resultIndex;
        // When the run context ignores table references, the zero-based index is used directly as
        // the row.
        if (!((ElementRunSpace)objectRunSpace).GetRunContext().IgnoreTableReferencesWhenResolvingTableStatesIndexedByRow())
        {
          RunSpaceTableCache tableCache = (RunSpaceTableCache) null;
          if (this.qualifier != null)
          {
            tableCache = elementRunSpace != null ? elementRunSpace.tableRowReferences : (RunSpaceTableCache) null;
            // With no run context the search of associated objects defaults to on.
            if (((ElementRunSpace)objectRunSpace).GetRunContext()?.SearchAssociatedObjectsOfCandidateObjectsForTableReferences() ?? true)
            {
              // The transfer node input's references are used only when the element's own cache
              // lacks the table and the input's cache has it.
              if (tableCache?.ContainsTable(this.table, objectRunSpace, StatisticsLevel.Level0) != true)
              {
                FixedObjectRunSpace fixedObject = (elementRunSpace as TransferNode)?.GetNodeInput()?.GetContext();
                if (fixedObject != null && fixedObject.tableRowReferences.ContainsTable(this.table, objectRunSpace, StatisticsLevel.Level0))
                  tableCache = fixedObject.tableRowReferences;
              }
            }
          }
          else
            tableCache = FenceLookup.FindFenceOut(this.table, objectRunSpace, context, processRunSpace, ((ElementRunSpace)objectRunSpace).GetRunContext(), StatisticsLevel.Level0, "LoadTableRow Instruction Get Best References");
          if (tableCache != null)
          {
            int[] rowIndexes = tableCache.GetRowIndexes(this.table, objectRunSpace);
            if (rowIndexes != null)
            {
              // The position is mapped to an absolute row. With rowIndexes [5, 9, 14], index [2]
              // gives position 1 and then row 9. Out-of-range positions keep the raw index and are
              // reported unless the run context allows indexing past related rows.
              if (rowIndex >= 0 && rowIndex < rowIndexes.Length)
                rowIndex = rowIndexes[rowIndex];
              else if (((ElementRunSpace)objectRunSpace).GetRunContext()?.AllowIndexingPastRelatedRowsForTableStateIndexing() != true)
                errorReporter.ReportError(string.Format(ResourceStrings.RuntimeErrorTableRowOutOfRange(), (object) (rowIndex + 1), (object) this.table.Name, (object) rowIndexes.Length), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
            }
          }
        }
      }
      else
      {
        // A missing row is reported with a resolution trace, but lookup.Index is still used below.
        LookupResult lookup = this.table.ResolveRow(context, objectRunSpace, processRunSpace, elementRunSpace, this.qualifier != null, ((ElementRunSpace)objectRunSpace).GetRunContext(), errorReporter, "LoadTableRow Instruction Get Active Row");
        if (lookup.IsMissing())
          errorReporter.ReportError(string.Format(ResourceStrings.RuntimeErrorTableRowReferenceException(), (object) this.table.Name, (object) string.Empty, (object) BoundTable.BuildResolutionTrace(context, processRunSpace, ((ElementRunSpace)objectRunSpace).GetRunContext())), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
        rowIndex = lookup.Index;
        ++stackIndex;
      }
      if (objectRunSpace.Behaviors == null)
      {
        errorReporter.ReportError(ResourceStrings.ErrorCouldNotResolveTableReference(), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
        return Token2.Zero;
      }
      // The object's Behaviors is indexed by the table's position in its parent's schedule helper,
      // and the run space is then taken at rowIndex.
      ElementRunSpace rowRunSpace = objectRunSpace.Behaviors[this.table.Parent.GetScheduleHelper().IndexOf(this.table)].GetRunSpace(rowIndex);
      valueStack[resultIndex] = new ExpressionValue(rowRunSpace);
      return Token2.Zero;
    }

    public override bool MakesTableReference(BoundTable table) => this.table == table;

    public override bool RequiresRunSpaceToEvaluate() => true;

    public override Operand Scope => Operand.FromSource(this.table.GetModel().GetInstanceFactory());

    public override string ToInfixString(System.Func<string> popFunc, Operation operation)
    {
      if (this.parameterCount == 1)
        return this.qualifier == null ? string.Format("{0}[{1}]", (object) this.table.Name, (object) popFunc()) : string.Format("{0}.{1}[{2}]", (object) this.qualifier, (object) this.table.Name, (object) popFunc());
      return this.qualifier == null ? this.table.Name : string.Format("{0}.{1}", (object) this.qualifier, (object) this.table.Name);
    }

    public string IncrementParameterCount()
    {
      ++this.parameterCount;
      // An index parameter replaces its own slot, so the result count drops from 1 to 0. A second
      // parameter is rejected.
      this.SetResultCount(0);
      if (this.parameterCount > 1)
        return ResourceStrings.ErrorInvalidNumberOfParameters();
      return (string) null;
    }

    public int ParameterCount => this.parameterCount;

    public int NumberRequiredParameters => 0;
  }

  /// <summary>
  /// Pushes the token's associated object or, failing that, its context element, whichever matches
  /// objectDefinition first. Otherwise it reports the most specific mismatch and pushes null.
  /// </summary>
  internal class ContextObjectInstruction : Operation
  {
    private readonly Storage.ObjectDefinition objectDefinition;
    private readonly IDefinitionLookup definitionLookup;
    private readonly bool hideName;

    public ContextObjectInstruction(Storage.ObjectDefinition objectDefinition, IDefinitionLookup definitionLookup, int argumentCount, bool hideName = false)
    {
      this.objectDefinition = objectDefinition;
      this.hideName = hideName;
      this.definitionLookup = definitionLookup;
      this.SetArgumentCount(10 * argumentCount);
      this.SetResultCount(1);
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
      UnitConversions conversions,
      bool useExpectedValue,
      IErrorReporter errorReporter)
    {
      ObjectRunSpace associatedObject = (ObjectRunSpace) null;
      // Both candidates come from the execution context; with a null context neither exists and
      // only the generic error is possible.
      if (context != null)
        associatedObject = (ObjectRunSpace) context.AssociatedObjectRunSpace;
      ElementRunSpace contextElement = (ElementRunSpace) null;
      if (context != null)
        contextElement = context.ContextElementRunSpace;
      string requiredTypes1 = (string) null;
      if (associatedObject != null)
      {
        if (DefinitionMatcher.IsDefinitionMatchWithReport((ElementRunSpace) associatedObject, (ElementDefinition) this.objectDefinition, false, ref requiredTypes1))
        {
          valueStack[stackIndex++] = new ExpressionValue((ElementRunSpace) associatedObject);
          return Token2.Zero;
        }
        // After a failed quiet check, string.Empty marks that this candidate existed and failed.
        // null still means no candidate, which is what the branches below test.
        requiredTypes1 = string.Empty;
      }
      string requiredTypes2 = (string) null;
      bool variableIndependent = false;
      if (contextElement != null)
      {
        // Besides the match result, CheckDefinitionMatch reports whether the mismatch is
        // variable-independent, which raises that message's priority below.
        if (DefinitionMatcher.CheckDefinitionMatch(contextElement, (ElementDefinition) this.objectDefinition, false, ref requiredTypes2, out variableIndependent))
        {
          valueStack[stackIndex++] = new ExpressionValue(contextElement);
          return Token2.Zero;
        }
        requiredTypes2 = string.Empty;
      }
      // Error priority is fixed. A variable-independent context element comes first, then the
      // associated object, then any other context element, then the generic message. Each chosen
      // candidate is re-checked with reporting on to build its message.
      if (requiredTypes2 != null & variableIndependent)
      {
        DefinitionMatcher.IsDefinitionMatchWithReport(contextElement, (ElementDefinition) this.objectDefinition, true, ref requiredTypes2);
        errorReporter.ReportError(requiredTypes2, context, objectRunSpace, elementRunSpace);
      }
      else if (requiredTypes1 != null)
      {
        DefinitionMatcher.IsDefinitionMatchWithReport((ElementRunSpace) associatedObject, (ElementDefinition) this.objectDefinition, true, ref requiredTypes1);
        errorReporter.ReportError(requiredTypes1, context, objectRunSpace, elementRunSpace);
      }
      else if (requiredTypes2 != null && !variableIndependent)
      {
        DefinitionMatcher.IsDefinitionMatchWithReport(contextElement, (ElementDefinition) this.objectDefinition, true, ref requiredTypes2);
        errorReporter.ReportError(requiredTypes2, context, objectRunSpace, elementRunSpace);
      }
      else
        errorReporter.ReportError("No associated or context object are attached to the active token", context, objectRunSpace, elementRunSpace);
      // Every failure path pushes a null element, keeping the stack one slot deeper.
      valueStack[stackIndex++] = new ExpressionValue((ElementRunSpace) null);
      return Token2.Zero;
    }

    public override bool MakesObjectDefinitionReference(Storage.ObjectDefinition definition) => this.objectDefinition == definition;

    public override void CollectReferencedObjects(IReferenceCollector collector) => collector.ObjectReferenced(this.objectDefinition);

    public override bool RequiresRunSpaceToEvaluate() => true;

    public override Operand Scope => Operand.FromSource((ElementDefinition) this.objectDefinition);

    /// <summary>
    /// With hideName the instruction contributes no text.
    /// </summary>
    public override string ToInfixString(System.Func<string> popFunc, Operation operation) => this.hideName ? string.Empty : this.definitionLookup.GetReferenceNameForDefinition(this.objectDefinition);
  }

  /// <summary>
  /// Pushes the object run space being evaluated. objectDefinition only supplies Scope, and
  /// identifier only supplies the infix text.
  /// </summary>
  internal class RunSpaceInstruction : Operation
  {
    private readonly Storage.ObjectDefinition objectDefinition;
    private readonly string identifier;

    public RunSpaceInstruction(Storage.ObjectDefinition objectDefinition, int argumentCount, string identifier = null)
    {
      this.SetArgumentCount(10 * argumentCount);
      this.SetResultCount(1);
      this.objectDefinition = objectDefinition;
      this.identifier = identifier;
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
      UnitConversions conversions,
      bool useExpectedValue,
      IErrorReporter errorReporter)
    {
      valueStack[stackIndex++] = new ExpressionValue((ElementRunSpace) objectRunSpace);
      return Token2.Zero;
    }

    public override Operand Scope => Operand.FromSource((ElementDefinition) this.objectDefinition);

    public override string ToInfixString(System.Func<string> popFunc, Operation operation) => this.identifier ?? string.Empty;

    public override ModelHelpers.InstructionClassification Classification => InstructionClassification.Reference;
  }

  /// <summary>
  /// Replaces the owner object on top of the stack with the run space in its node slot for this
  /// transfer point.
  /// </summary>
  internal class TransferPointElementInstruction : Operation
  {
    private readonly ExternalNodeElement transferPoint;

    public TransferPointElementInstruction(ExternalNodeElement transferPoint, int argumentCount)
    {
      this.transferPoint = transferPoint;
      this.SetArgumentCount(10 * argumentCount + 9);
      this.SetResultCount(0);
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
      UnitConversions conversions,
      bool useExpectedValue,
      IErrorReporter errorReporter)
    {
      int ownerIndex;
      int resultIndex = ownerIndex = stackIndex - 1;
      // SortOrder indexes NodeSlots. An owner that is not an object run space, or that has too few
      // slots, gets Any with an error.
      if (valueStack[ownerIndex].GetElement() is ObjectRunSpace owner && owner.NodeSlots.Length > this.transferPoint.SortOrder)
        valueStack[resultIndex] = new ExpressionValue((ElementRunSpace) owner.NodeSlots[this.transferPoint.SortOrder]);
      else
      {
        errorReporter.ReportError(ResourceStrings.ErrorInvalidExternalNode(), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
        valueStack[resultIndex] = ExpressionValue.Any;
      }
      return Token2.Zero;
    }

    public override bool MakesTransferPointReference(ExternalNodeElement element) => this.transferPoint == element;

    public override bool MakesObjectDefinitionReference(Storage.ObjectDefinition definition) => this.transferPoint.NodeReference == definition;

    public override Operand Scope => Operand.FromSource((ElementDefinition) this.transferPoint.NodeReference);

    public override string ToInfixString(System.Func<string> popFunc, Operation operation) => this.JoinNames(popFunc, (System.Func<string>) (() => this.transferPoint.InstanceName));
  }

  /// <summary>
  /// Replaces the owner object on top of the stack with a reference to this list on that owner.
  /// </summary>
  internal class ListReferenceInstruction : Operation
  {
    private readonly ObjectList list;

    public ListReferenceInstruction(ObjectList list, int argumentCount)
    {
      this.list = list;
      this.SetArgumentCount(10 * argumentCount + 9);
      this.SetResultCount(0);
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
      UnitConversions conversions,
      bool useExpectedValue,
      IErrorReporter errorReporter)
    {
      int ownerIndex;
      int resultIndex = ownerIndex = stackIndex - 1;
      ObjectRunSpace owner = valueStack[ownerIndex].GetElement() as ObjectRunSpace;
      // A non-object owner is reported, but a list reference with a null owner is still written.
      if (owner == null)
        errorReporter.ReportError(ResourceStrings.ErrorInvalidListReference(), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
      valueStack[resultIndex] = new ExpressionValue(new ListReference2(this.list, owner));
      return Token2.Zero;
    }

    public override bool MakesListReference(ObjectList list) => this.list == list;

    public override Operand Scope => Operand.CancelledState;

    public override string ToInfixString(System.Func<string> popFunc, Operation operation) => this.JoinNames(popFunc, (System.Func<string>) (() => this.list.InstanceName));
  }

  /// <summary>
  /// Replaces the owner on top of the stack with this calendar's task schedule, taken from the
  /// owner's model run.
  /// </summary>
  internal class ScheduleReferenceInstruction : Operation
  {
    private readonly CalendarDefinition calendar;

    public ScheduleReferenceInstruction(CalendarDefinition calendar, int argumentCount)
    {
      this.calendar = calendar;
      this.SetArgumentCount(10 * argumentCount + 9);
      this.SetResultCount(0);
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
      UnitConversions conversions,
      bool useExpectedValue,
      IErrorReporter errorReporter)
    {
      int ownerIndex;
      int resultIndex = ownerIndex = stackIndex - 1;
      // The model run is looked up from the owner and the context. Without one the result is Any
      // with an error.
      ModelRun run = RandomStreamLocator.GetRandomStream(valueStack[ownerIndex].GetElement() as ObjectRunSpace, context);
      if (run == null)
      {
        errorReporter.ReportError(ResourceStrings.ErrorInvalidScheduleReference(), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
        valueStack[resultIndex] = ExpressionValue.Any;
        return Token2.Zero;
      }
      TaskSchedule schedule = run.GetTaskScheduleFactory().GetSchedule(this.calendar);
      valueStack[resultIndex] = new ExpressionValue(schedule);
      return Token2.Zero;
    }

    public override bool MakesScheduleReference(CalendarDefinition calendar) => this.calendar == calendar;

    public override Operand Scope => Operand.SkippedState;

    public override string ToInfixString(System.Func<string> popFunc, Operation operation) => this.JoinNames(popFunc, (System.Func<string>) (() => this.calendar.GetName()));
  }
}

namespace Expressions
{
  /// <summary>
  /// Replaces a scope object on the stack with the run space of this model element inside it. An
  /// optional 1-based index picks one agent from the element's population.
  /// </summary>
  internal class ElementReferenceInstruction : Operation, IParameterCountable
  {
    private readonly LogExpressions.ModelElement element;
    private readonly bool quoteOnMatch;
    /// <summary>
    /// When quoteOnMatch is set, a name equal to reservedName is wrapped in backticks in the infix
    /// text.
    /// </summary>
    private readonly string reservedName;
    private int parameterCount;

    public ElementReferenceInstruction(LogExpressions.ModelElement element, int argumentCount, bool quoteOnMatch, string reservedName)
    {
      this.element = element;
      this.quoteOnMatch = quoteOnMatch;
      this.reservedName = reservedName;
      this.SetArgumentCount(10 * argumentCount + 9);
      this.SetResultCount(0);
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
      UnitConversions conversions,
      bool useExpectedValue,
      IErrorReporter errorReporter)
    {
      int top = stackIndex - 1;
      // The scope sits beneath any parameter. With an index the stack ends [scope, number];
      // without one it ends [scope].
      int scopeIndex = top - this.parameterCount;
      int resultIndex = top;
      ElementRunSpace scopeElement = valueStack[scopeIndex].GetElement();
      ObjectRunSpace scoping = scopeElement as ObjectRunSpace;
      if (scopeElement == null || scoping == null)
        errorReporter.ReportError(ResourceStrings.ErrorRuntimeReferenceNullElementReferenceException(), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
      ElementRunSpace target = this.element.FindRunSpace(scoping);
      // A missing target, or one whose definition is not this element, is reported, but evaluation
      // continues with that target.
      if (target == null || !object.ReferenceEquals(this.element, target.ElementDefinition))
      {
        string message = string.Format(ResourceStrings.ErrorInvalidObjectReference(), (object) (objectRunSpace != null ? objectRunSpace.ElementDefinition.InstanceName : "[Nothing]"), (object) (objectRunSpace != null ? objectRunSpace.ElementDefinition.definition.Name : "[Nothing]"));
        errorReporter.ReportError(message, context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
      }
      PopulationAgent agent = target as PopulationAgent;
      if (this.parameterCount == 1)
      {
        // The agent number is popped, and the result slot moves down onto the scope.
        int agentNumber = (int) valueStack[stackIndex - 1].GetNumber();
        stackIndex = stackIndex - 1;
        --resultIndex;
        if (agent != null)
        {
          int index = agentNumber - 1;
          // Agents are counted only for a static parent population; otherwise the count is 0 and
          // the "no agents" error applies. With 5 agents, number 3 selects Agents[2], while 0 or 6
          // is out of range.
          int agentCount = agent.IsAgentPopulationStaticParent ? agent.GetDisplayPath().Agents.Count : 0;
          if (index >= 0 && index < agentCount)
            target = agent.GetDisplayPath().Agents[index];
          else if (agentCount == 0)
            errorReporter.ReportError(string.Format(ResourceStrings.ErrorInvalidIndexIntoAgentsNoAgents(), (object) agentNumber), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
          else
            errorReporter.ReportError(string.Format(ResourceStrings.ErrorInvalidIndexIntoAgentsIndexInvalid(), (object) agentNumber, (object) agentCount), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
        }
        else
          errorReporter.ReportError(ResourceStrings.ErrorInvalidIndexIntoAgentsNotAnAgent(), context, (ObjectRunSpace) objectRunSpace, elementRunSpace);
      }
      // The target is written even after errors, so the scope slot always holds a result.
      valueStack[resultIndex] = new ExpressionValue(target);
      return Token2.Zero;
    }

    public override bool MakesElementReference(LogExpressions.ModelElement element) => (object) this.element == element;

    public override bool RequiresRunSpaceToEvaluate() => true;

    /// <summary>
    /// Unindexed ElementBase references use the run-space-attached form of the scope operand.
    /// Indexed references, and other element types, use the in-run-space form.
    /// </summary>
    public override Operand Scope => this.parameterCount == 0 && (object) this.element is ElementBase ? Operand.FromSourceWithRunSpace((ElementDefinition) (object) this.element.definition, this.element) : Operand.FromSourceInRunSpace((ElementDefinition) (object) this.element.definition, this.element);

    public override string ToInfixString(System.Func<string> popFunc, Operation operation)
    {
      return this.JoinNames(popFunc, (System.Func<string>) (() =>
      {
        string name = this.element.InstanceName;
        string assignedName = string.Empty;
        // A name that fails validation is wrapped in backticks. The exception is a name of the
        // form a@b whose two parts are both valid.
        if (!NameValidator.IsValidName(name, false, ref assignedName, false))
        {
          bool flag = true;
          if (name.Contains("@"))
          {
            string[] strArray = name.Split('@');
            if (strArray.Length == 2 && NameValidator.IsValidName(strArray[0], false, ref assignedName, false) && NameValidator.IsValidName(strArray[1], false, ref assignedName, false))
              flag = false;
          }
          if (flag)
            name = StringExtensions.WrapInBackticks(name);
        }
        else if (this.quoteOnMatch && name == this.reservedName)
          name = StringExtensions.WrapInBackticks(name);
        // An index parameter is appended in square brackets.
        return this.parameterCount == 0 ? name : string.Format("{0}[{1}]", (object) name, (object) popFunc());
      }));
    }

    public override ModelHelpers.InstructionClassification Classification => InstructionClassification.Reference;

    public string IncrementParameterCount()
    {
      ++this.parameterCount;
      // An index consumes one extra operand, so the result count becomes -1. More parameters than
      // MaxParameterCount are rejected.
      this.SetResultCount(-1);
      if (this.parameterCount > this.MaxParameterCount)
        return ResourceStrings.ErrorInvalidNumberOfParameters();
      return (string) null;
    }

    /// <summary>
    /// Only ElementBase elements accept an agent index; all others allow no parameter.
    /// </summary>
    private int MaxParameterCount => this.element is ElementBase ? 1 : 0;

    public int ParameterCount => this.parameterCount;

    public int NumberRequiredParameters => 0;
  }
}
