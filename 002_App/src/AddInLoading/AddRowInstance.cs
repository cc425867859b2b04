/*
 * Runs the AddRow step. It binds the five properties from AddRowDefinition by name, and it hides
 * the key column value in the grid when the license disallows keyed output rows. Execute resolves
 * the target table and exits without adding a row when the reference is not a table or the add-row
 * condition evaluates to zero. Otherwise it checks the output table and key value and adds the
 * row. It then records a table-row reference on either the running token or a resolved object or
 * element, and traces the result when tracing is on.
 */
using System;
using AllocationModel;
using Bindings;
using Calendars;
using Constraints;
using DataTable2;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using Properties;
using Properties2;
using PropertyGrid;
using Resources2;
using Schedules;
using Dorvetec.DorvetecEnums;
using Storage;

namespace AddInLoading
{
  internal class AddRowInstance : Definitions.SeededDefinitionBase<AddRowDefinition>
  {
    /// <summary>
    /// Filled by BindToPropertyInstances and null before it runs. Because of the as casts, a field
    /// is also null when the found property has another type.
    /// </summary>
    private EnumGridProperty objectType;
    private ElementPropertyInstance objectOrElement;
    private Tables.ChoiceArgument tableName;
    private NumericExpression keyColumnValue;
    private NumericExpression addRowCondition;

    public AddRowInstance(string suffixGuid, ServiceContainer projectContext)
      : base(suffixGuid, projectContext)
    {
    }

    protected override void BindToPropertyInstances()
    {
      this.objectType = (object) this.propertyGroup.Find(p => p.Name == "ObjectType", FactoryFlag.Flag0) as EnumGridProperty;
      this.objectOrElement = (object) this.propertyGroup.Find(p => p.Name == "ObjectOrElement", FactoryFlag.Flag0) as ElementPropertyInstance;
      this.tableName = (object) this.propertyGroup.Find(p => p.Name == "TableName", FactoryFlag.Flag0) as Tables.ChoiceArgument;
      this.keyColumnValue = (object) this.propertyGroup.Find(p => p.Name == "KeyColumnValue", FactoryFlag.Flag0) as NumericExpression;
      this.addRowCondition = (object) this.propertyGroup.Find(p => p.Name == "AddRowCondition", FactoryFlag.Flag0) as NumericExpression;
      base.BindToPropertyInstances();
    }

    public EnumGridProperty ObjectTypeProperty() => this.objectType;

    public ElementPropertyInstance ObjectOrElementProperty() => this.objectOrElement;

    public Tables.ChoiceArgument TableNameProperty() => this.tableName;

    public NumericExpression KeyColumnValueProperty() => this.keyColumnValue;

    public NumericExpression AddRowConditionProperty() => this.addRowCondition;

    /// <summary>
    /// Builds the base list, then hides the KeyColumnValue item (matched by the bound property's
    /// name) when the license check fails. If no such item is found, nothing is hidden.
    /// </summary>
    public override TreeItemList GetGridPropertyItemList(TreeItemList properties, Bindings.ObjectDefinition owningControl)
    {
      TreeItemList properties1 = base.GetGridPropertyItemList(properties, owningControl);
      if (!LicenseManager.Create(this.definition.Context).AllowsKeyedOutputRows())
      {
        TreeItem id = properties1.Find((Predicate<TreeItem>) (y => y.Name == this.keyColumnValue.Name));
        if (id != null)
          id.SetHidden(true);
      }
      return properties1;
    }

    public override void Execute(Definitions.TokenRunSpace2 ec)
    {
      ItemReference jwTable = ElementResolver.ResolveTarget((ExecutionContext) ec, this.TableNameProperty(), (ObjectRunSpace) null);
      // The order of the checks matters. A non-table reference exits at once, and the condition is
      // evaluated only when HasValueFor is above zero. Example: a condition evaluating to 0 skips
      // the add, while one evaluating to 1, or one with no value, proceeds.
      if (!jwTable.IsTable() || this.AddRowConditionProperty().HasValueFor((ExecutionContext) ec, ec.ParentRunSpace) > 0.0 && (double) this.AddRowConditionProperty().Evaluate(ec, ec.ParentRunSpace) == 0.0)
      {
        // Leaves through the primary exit with false, the same call made after a successful add.
        PrimaryExit.Execute(ec, false);
      }
      else
      {
        // The name used in errors and traces prefers the group's name over the table's. It stays
        // null when neither is set.
        string str = (string) null;
        if (jwTable.Group != null)
          str = jwTable.Group.Name;
        else if (jwTable.Table != null)
          str = jwTable.Table.Name;
        // The step reports an error when the reference has no group or its model fails the IsInputTable()
        // check; the name found above is used in the message.
        if (jwTable.Group == null || jwTable.Group.GetModel().IsInputTable())
          ErrorReporter.ReportPropertyError((ExecutionContext) ec, (PropertyInstance) this.TableNameProperty(), string.Format(ResourceStrings.ErrorAddRowStepInvalidOutputTableReference(), (object) str));
        // A non-null key state means the output table is keyed and needs a key value. For an
        // unkeyed table, a supplied key value only triggers a warning.
        StateVariableDefinition keyColumn = jwTable.Group.GetModel().GetKeyState();
        Expressions2.ExpressionValue gkxVar = this.KeyColumnValueProperty().Evaluate(ec, ec.ParentRunSpace);
        // Empty or Any counts as no key value. A keyed table given such a value reports an error.
        // An unkeyed table given a real value, say 5, only raises the KeyColumnValueNotUsed
        // warning.
        if (keyColumn != null && (gkxVar.IsEmpty() || gkxVar == ExpressionValue.Any))
          ErrorReporter.ReportPropertyError((ExecutionContext) ec, (PropertyInstance) this.KeyColumnValueProperty(), string.Format(ResourceStrings.ErrorAddRowStepKeyColumnValueNotProvided(), (object) str));
        if (keyColumn == null && !gkxVar.IsEmpty() && !(gkxVar == ExpressionValue.Any))
          ec.runtimeWarningHandler(ec.ParentRunSpace, new RuntimeWarning("Warning_AddRowStep_KeyColumnValueNotUsed"), ec, ResourceStrings.WarningAddRowStepKeyColumnValueNotUsedHeading(), string.Format(ResourceStrings.WarningAddRowStepKeyColumnValueNotUsedContent(), (object) str, (object) gkxVar.ToString()), (string) null);
        int num1;
        // ObjectElement links the row to the running token itself; any other type resolves the
        // target from ObjectOrElement.
        if ((SetTableObjectType) this.ObjectTypeProperty().GetEnumValue((ExecutionContext) ec, ec.ParentRunSpace) == SetTableObjectType.ObjectElement)
        {
          // The trace prints 1 plus this returned value, so a return of 0 shows as row 1.
          num1 = jwTable.Group.AddOutputRow(ec, (ElementRunSpace) ec, jwTable, (ExpressionValue) gkxVar);
          // LocateRow's result minus one is the index passed to FormatLink. Any non-null string
          // returned by FormatLink is reported as an error.
          int an = jwTable.Group.LocateRow((ExecutionContext) ec, (ElementRunSpace) null, jwTable.Parent) - 1;
          string msg2 = ec.tableRowReferences.FormatLink(jwTable, jwTable.Parent, (FenceToken) an, (ExecutionContext) ec);
          if (msg2 != null)
            ErrorReporter.ReportErrorInContext((ExecutionContext) ec, msg2);
          if (ec.TraceFlag)
          {
            string traceMsgType = string.Format(ResourceStrings.TraceAddRowStepAddedRow(), (object) (1 + num1).ToString(), (object) str);
            string traceMsg = string.Format(ResourceStrings.TraceAddRowStepSetReferenceForToken(), (object) ec.Name, (object) (1 + num1).ToString(), (object) str);
            ec.traceMethod(ec, ScopeKind.Scope0, traceMsgType);
            ec.traceMethod(ec, ScopeKind.Scope0, traceMsg);
          }
        }
        else
        {
          // When no element resolves, nothing is added, linked or traced, and the step still
          // leaves through the primary exit below.
          ElementRunSpace target = ElementResolver.ResolveElementFromPropertyValue<ElementRunSpace>((ExecutionContext) ec, this.ObjectTypeProperty(), (PropertyInstance) this.ObjectOrElementProperty(), false, false);
          if (target != null)
          {
            num1 = jwTable.Group.AddOutputRow(ec, target, jwTable, (ExpressionValue) gkxVar);
            // Here the index is the target's own row count for this group and parent, minus one.
            int index = target.tableRowReferences.CountRows(jwTable.Group, jwTable.Parent) - 1;
            string msg = target.tableRowReferences.FormatLink(jwTable, jwTable.Parent, (FenceToken) index, (ExecutionContext) ec);
            if (msg != null)
              ErrorReporter.ReportErrorInContext((ExecutionContext) ec, msg);
            if (ec.TraceFlag)
            {
              string traceMsgType = string.Format(ResourceStrings.TraceAddRowStepAddedRow(), (object) (1 + num1).ToString(), (object) str);
              string traceMsg = string.Format(ResourceStrings.TraceAddRowStepSetReferenceForObjectOrElement(), (object) target.HierarchicalName, (object) (1 + num1).ToString(), (object) str);
              ec.traceMethod(ec, ScopeKind.Scope0, traceMsgType);
              ec.traceMethod(ec, ScopeKind.Scope0, traceMsg);
            }
          }
        }
        // Reached on every path that passed the early check, whether or not a row was added.
        PrimaryExit.Execute(ec, false);
      }
    }
  }
}
