/*
 * Executes the AddStock step row by row, then finishes with a state assignment and an optional
 * alternate-exit token. Execute walks each StockAdditions row in its own resolution scope and
 * skips rows whose skip condition is above zero. Each remaining row either puts stock away into a
 * resolved storage bin or sends a putaway request for a stock reservation of type 0. After the
 * loop, Execute leaves through the primary exit with true. FinalizeExecution is a separate entry
 * point: it stores the given entity in the SaveStockQuantReference state and, when the alternate
 * exit has a destination, spawns a token and sends it there.
 */
using Allocation;
using AllocationModel;
using App.Inventory;
using Calendars;
using Constraints;
using DataTable2;
using Descriptors;
using Experimentation;
using Expressions2;
using Localization;
using LogExpressions;
using Properties;
using Resources2;
using Dorvetec.DorvetecEnums;
using Storage;
using Visuals;
using TokenRunSpace2 = Definitions.TokenRunSpace2;
using RepeatGroup = Tables.RepeatGroup;
using ConnectionArgument = ModelElements.ConnectionArgument;

namespace AddInLoading
{
  internal class AddStockInstance : Definitions.SeededDefinitionBase<AddStockDefinition>
  {
    /// <summary>
    /// Unlike the as casts in AddRowInstance, the direct casts in BindToPropertyInstances throw
    /// InvalidCastException when a found property has another type. A property that is not found
    /// leaves the field null.
    /// </summary>
    private Tables.RepeatGroup stockAdditions;
    private ModelElements.ConnectionArgument saveStockQuantReference;

    public AddStockInstance(string suffixGuid, ServiceContainer projectContext)
      : base(suffixGuid, projectContext)
    {
    }

    protected override void BindToPropertyInstances()
    {
      this.SetStockAdditions((RepeatGroup) (object) this.propertyGroup.Find(p => p.Name == "StockAdditions", FactoryFlag.Flag0));
      this.SetSaveStockQuantReference((ConnectionArgument) (object) this.propertyGroup.Find(p => p.Name == "SaveStockQuantReference", FactoryFlag.Flag0));
      base.BindToPropertyInstances();
    }

    public Tables.RepeatGroup StockAdditions() => this.stockAdditions;

    private void SetStockAdditions(Tables.RepeatGroup value) => this.stockAdditions = value;

    public ModelElements.ConnectionArgument SaveStockQuantReference() => this.saveStockQuantReference;

    private void SetSaveStockQuantReference(ModelElements.ConnectionArgument value) => this.saveStockQuantReference = value;

    public override void Execute(Definitions.TokenRunSpace2 ec)
    {
      // The row count is read once before the loop, and rows are resolved by index 0 to count
      // minus 1.
      int num1 = this.StockAdditions().GetRowCount((ExecutionContext) ec, ec.ParentRunSpace, (ElementRunSpace) null);
      for (int num2 = 0; num2 < num1; ++num2)
      {
        // The using block disposes each row's scope at the end of the iteration, including when
        // continue skips the row. The integer given to CreateHandle is the entry's position as
        // added in AddStockDefinition.
        using (ResolutionScope ir = this.StockAdditions().CreateRowScope(num2, (ExecutionContext) ec, ec.ParentRunSpace, (ElementRunSpace) null, StatisticsOption.Option0))
        {
          ElementHandle<NumericExpression> skipCondition = ir.CreateHandle<NumericExpression>(6);
          // Example: a skip condition evaluating to 1 skips the row, while 0 or a negative value
          // lets it run.
          if ((double) skipCondition.Resolve((ExecutionContext) ec, ec.ParentRunSpace, num2) > 0.0)
            continue;
          ElementHandle<EnumGridProperty> index1 = ir.CreateHandle<EnumGridProperty>(0);
          if ((StockAdditionType) index1.ResolveEnum(ec, ec.ParentRunSpace, num2) == StockAdditionType.StorageBin)
          {
            StorageRunSpaceBase storageBin = ElementResolver.ResolveSpecificElementByProperty<StorageRunSpaceBase, ElementPropertyInstance>((ExecutionContext) ec, ir.CreateHandle<ElementPropertyInstance>(1), num2, false, false);
            InventoryRunSpace material = ElementResolver.ResolveSpecificElementByProperty<InventoryRunSpace, ElementPropertyInstance>((ExecutionContext) ec, ir.CreateHandle<ElementPropertyInstance>(2), num2, false, false);
            ElementHandle<NumericExpression> index2 = ir.CreateHandle<NumericExpression>(3);
            double num5 = (double) index2.Resolve((ExecutionContext) ec, ec.ParentRunSpace, num2);
            ElementHandle<NumericExpression> index3 = ir.CreateHandle<NumericExpression>(4);
            // If either the bin or the material fails to resolve, the row adds nothing and reports
            // nothing here.
            if (storageBin != null && material != null)
              storageBin.PutawayStock(ec, material, num5, index3, num2);
          }
          else
          {
            ElementHandle<StockReference> index4 = ir.CreateHandle<StockReference>(5);
            StockReservation reservation = index4.ResolveStockReservation(ec, ec.ParentRunSpace, num2);
            // A reservation that does not resolve is passed over without an error.
            if (reservation != null)
            {
              // Only stock type 0 is put away, through the storage bin of the reservation's quant.
              // Other types report an error on the reservation property, and the loop continues
              // with the next row.
              if ((int) reservation.GetStockType() == 0)
                reservation.GetStockQuant().StorageBin().PutawayRequest(ec, reservation);
              else
                ErrorReporter.ReportPropertyError((ExecutionContext) ec, index4.GetTarget(), string.Format(ResourceStrings.ErrorAddStockStepInvalidStockReservationType(), (object) reservation.GetStockType()));
            }
          }
        }
      }
      PrimaryExit.Execute(ec, true);
    }

    internal void FinalizeExecution(Definitions.TokenRunSpace2 ec, ExecutionArgs saveEntity)
    {
      VariableBinding jzSaveSpecification = ElementResolver.ResolveStateOfType((ExecutionContext) ec, this.SaveStockQuantReference(), ElementResolver.StateValueDataType.ObjectOrElementReference);
      // The state is assigned only when the resolved binding's status is 0.
      if ((int) jzSaveSpecification.GetStatus() == 0)
        StateAssignmentHelper.AssignStateVariable(ec, new ElementHandle<ConnectionArgument>(this.SaveStockQuantReference()), jzSaveSpecification, (ExpressionValue) (ElementRunSpace) saveEntity);
      // Without an alternate destination, the method ends after the assignment and no token is
      // spawned.
      if (!AlternateExit.HasDestination())
        return;
      // The new token copies the current token's parent override, data source parent, pending
      // transfer, allocation and table-row references.
      TokenRunSpace2 param = ec.GetOwner().SpawnToken(ec, (Tables.ModelStep) this, ec.ParentOverride, ec.DataSourceParent, ec.GetPendingTransfer(), ec.Allocation, ec.tableRowReferences);
      AlternateExit.Execute(param, true);
    }
  }
}
