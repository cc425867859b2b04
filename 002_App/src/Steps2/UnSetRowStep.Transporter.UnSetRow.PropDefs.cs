/*
 * Removes table row references held either by the running token or by a resolved object or
 * element, then leaves through the primary exit on each path shown. BindToPropertyInstances caches
 * five property instances found by name, and Execute reads them through the accessors, so binding
 * must happen before Execute runs. Execute checks an optional condition, resolves the target, and
 * then either releases every reference at once or walks the TableNames rows, clearing one link per
 * table. A failed clear is reported as an error, but the loop and the exit still go on.
 */
using AllocationModel;
using Calendars;
using Constraints;
using DataTable2;
using Descriptors;
using Hosting;
using Properties;
using Resources2;
using Storage;
using LogExpressions;
using Properties2;
using Tables;
using c = Dorvetec.Containers;
using e = Dorvetec.DorvetecEnums;

namespace Steps2
{
 internal class UnSetRowStep : Definitions.SeededDefinitionBase<UnSetRowElement> 	 {
  private EnumGridProperty tableType;
  private Tables.RepeatGroup tableNames;
  private EnumGridProperty objectType;
  private LogExpressions.ElementPropertyInstance objectOrElement;
  private NumericExpression unSetRowCondition;
  public UnSetRowStep(string y, ServiceContainer z) : base(y, z) 
  {
  }

  protected override void BindToPropertyInstances()
  {
   // Each lookup casts with as, so an instance with the expected name but a different type leaves
   // the field null instead of throwing.
   tableType = propertyGroup.Find((PropertyInstance y) => y.Name == "TableType", FactoryFlag.Flag0) as EnumGridProperty;
   tableNames = propertyGroup.Find((PropertyInstance y) => y.Name == "TableNames", FactoryFlag.Flag0) as RepeatGroup;
   objectType = propertyGroup.Find((PropertyInstance y) => y.Name == "ObjectType", FactoryFlag.Flag0) as EnumGridProperty;
   objectOrElement = propertyGroup.Find((PropertyInstance y) => y.Name == "ObjectOrElement", FactoryFlag.Flag0) as ElementPropertyInstance;
   unSetRowCondition = propertyGroup.Find((PropertyInstance y) => y.Name == "UnSetRowCondition", FactoryFlag.Flag0) as NumericExpression;
   // The base binding runs after this class's fields are set.
   base.BindToPropertyInstances();
  }

  public EnumGridProperty TableTypeProperty()
  {
   return tableType;
  }

  public Tables.RepeatGroup TableNamesProperty()
  {
   return tableNames;
  }

  public EnumGridProperty ObjectTypeProperty()
  {
   return objectType;
  }

  public LogExpressions.ElementPropertyInstance ObjectOrElementProperty()
  {
   return objectOrElement;
  }

  public NumericExpression UnSetRowConditionProperty()
  {
   return unSetRowCondition;
  }

  public override void Execute(Definitions.TokenRunSpace2 y)
  {
   // The condition only gates the step when it has a value: a blank condition proceeds, 0.5
   // proceeds, and 0 or -1 skips straight to the exit with nothing removed.
   if (this.UnSetRowConditionProperty().HasValueFor((ExecutionContext)y, y.ParentRunSpace) != 0 && (double) this.UnSetRowConditionProperty().Evaluate(y, y.ParentRunSpace) <= 0d)
   {
	PrimaryExit.Execute(y, false);
	return;
   }
   e.UnSetRowObjectType z = (e.UnSetRowObjectType) this.ObjectTypeProperty().GetEnumValue(y, y.ParentRunSpace);
   ElementRunSpace aa;
   // The Token object type works on the running token itself, while every other type resolves the
   // target through the ObjectType and ObjectOrElement properties.
   if (z == e.UnSetRowObjectType.Token)
   	 aa = y;
   else
	 aa = ElementResolver.ResolveElementFromPropertyValue<ElementRunSpace>(y, this.ObjectTypeProperty(), this.ObjectOrElementProperty(), true, false);
   // If resolution yields no run space, nothing is removed and no error is raised.
   if (aa == null)
	{
	 PrimaryExit.Execute(y, false);
	  return;
	}
   // AllTables releases the whole reference set in one call, and the TableNames rows are ignored.
   if ((e.UnSetRowTableType) this.TableTypeProperty().GetEnumValue(y, y.ParentRunSpace) == e.UnSetRowTableType.AllTables)
   {
	if (y.TraceFlag)
	{
	 string ad = string.Format(z == e.UnSetRowObjectType.Token ? global::Localization.ResourceStrings.TraceUnSetRowStepRemovingAllTableRowReferencesForToken() : global::Localization.ResourceStrings.TraceUnSetRowStepRemovingAllTableRowReferencesForObjectOrElement(), aa.HierarchicalName);
	 y.traceMethod(y, global::Localization.ScopeKind.Scope0, ad);
	}
	aa.tableRowReferences.Release();
   }
   else
   {
   	// The row count is read once before the loop, and each row gets its own scope, which is
   	// disposed at the end of that iteration.
   	for (int ae = this.TableNamesProperty().GetRowCount((ExecutionContext)y, y.ParentRunSpace, null), af = 0; af < ae; af++)
   	{
   	 using (ResolutionScope ag = this.TableNamesProperty().CreateRowScope(af, (ExecutionContext)y, y.ParentRunSpace, null, StatisticsOption.Option0))
   	 {
   	  // Column 0 of the row names the target; targets that are not tables are skipped without a
   	  // trace.
   	  ItemReference ah = ElementResolver.ResolveTarget(y, (ChoiceArgument)ag.CreateHandle<ChoiceArgument>(0).GetTarget(), null);
   	  if (!ah.IsTable())
   	   continue;
   	  // The stored link value is shifted by one, so a link value of 4 gives row number 5 in traces
   	  // and errors, and -1 gives 0, which is traced as <BeforeFirst>.
   	  int ai = aa.tableRowReferences.GetLinkValue(ah).Value() + 1;
   	  string aj;
   	  if (ai <= 0)
   	  {
   	   // A missing link (row number 0 or below) is skipped unless the table is the primary table
   	   // of this reference set; for the primary table the clear still runs. The comparison is by
   	   // reference identity.
   	   if (ah.Group == null || (object)ah.Group != (object)aa.tableRowReferences.PrimaryTable())
   	   {
    	if (y.TraceFlag)
    	{
     	 string am = string.Format(z == e.UnSetRowObjectType.Token ? global::Localization.ResourceStrings.TraceUnSetRowStepNoTableRowReferenceFoundForToken() : global::Localization.ResourceStrings.TraceUnSetRowStepNoTableRowReferenceFoundForObjectOrElement(), aa.HierarchicalName, ah.FullName);
     	 y.traceMethod(y, global::Localization.ScopeKind.Scope0, am);
    	}
    	continue;
	   }
   	  }
   	  if (y.TraceFlag)
   	  {
    	string an = string.Format(z == e.UnSetRowObjectType.Token ? global::Localization.ResourceStrings.TraceUnSetRowStepRemovingTableRowReferenceForToken() : global::Localization.ResourceStrings.TraceUnSetRowStepRemovingTableRowReferenceForObjectOrElement(), aa.HierarchicalName, ai == 0 ? "<BeforeFirst>" : ai.ToString(), ah.FullName);
    	y.traceMethod(y, global::Localization.ScopeKind.Scope0, an);
   	  }
   	  // ClearLink returns a message string when clearing fails and null when it succeeds.
   	  aj = aa.tableRowReferences.ClearLink(ah, (ExecutionContext)y, ah.Parent, true);
   	  if (aj != null)
   	  {
	   if (y.TraceFlag)
	   {
	    // When tracing, the remaining references are dumped before the error is reported.
	    BoundTable.TraceReferences(aa.tableRowReferences, (z == e.UnSetRowObjectType.Token ? "Token" : "Object/Element") + " (" + aa.HierarchicalName + ")", y, ((ElementRunSpace)y).GetRunContext(), null);
	   }
   	   string aw = z == e.UnSetRowObjectType.Token ? global::Localization.ResourceStrings.ErrorUnSetRowStepForTokenUnsetTableReference() : global::Localization.ResourceStrings.ErrorUnSetRowStepForObjectOrElementUnsetTableReference();
   	   // The error text combines the target name, the shifted row number, the table name and the
   	   // message from ClearLink.
   	   aj = string.Format(aw, aa.HierarchicalName, ai.ToString(), ah.FullName, aj);
   	   ErrorReporter.ReportErrorInContext(y, aj);
   	  }
     }
    }
   }
   PrimaryExit.Execute(y, false);
  }
 }
}
