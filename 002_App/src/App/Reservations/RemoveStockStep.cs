/*
 * Defines a step that removes stock, row by row, together with its runtime instance. The
 * constructor builds a repeating StockRemovals property. Each row holds a removal type, a storage
 * bin, a material, a quantity and a selection condition for directed removal, a stock reservation
 * reference for the other type, and a skip condition. At run time Execute walks the rows and reads
 * cells by column position. It either asks the storage bin to remove stock or consumes a removal
 * reservation through its stock quant's storage bin. SaveStockQuantity is a separate entry point:
 * it stores an element in the SaveStockQuantReference state and, if the alternate exit has a
 * destination, spawns a token through it.
 */
using Allocation;
using AllocationModel;
using App.Inventory;
using Bindings;
using Calendars;
using Constraints;
using DataTable2;
using Descriptors;
using Experimentation;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Properties2;
using Resources2;
using Storage;
using Visuals;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using StateReferenceProperty = Definitions.StateReferenceProperty;
using TokenRunSpace2 = Definitions.TokenRunSpace2;
using ModelStep = Tables.ModelStep;
using RepeatGroup = Tables.RepeatGroup;

namespace App.Reservations
{
    /// <summary>
    /// Step for removing stock from storage bins or through removal reservations  
    /// </summary>
    [Dorvetec.Containers.StepCategory("Regular")]
    internal class RemoveStockStep : Definitions.SingletonStepDefinition<RemoveStockStep>
    {
        //2) Constructor with provided context
        /// <summary>
        /// Constructor for the Remove Stock Step
        /// </summary>
        public RemoveStockStep(ServiceContainer context)
            : base("RemoveStock", context, ("Removed", "", ""))
        {
            // Step Options 
            this.SetDescription(ResourceStrings.StepDescriptionRemoveStock());

            // Original exit  
            this.GetExitConnector().Name = "Original";

            //////////////////
            // Properties In Order  
            //////////////////   

            // Setup the categories for the row based properties  
            RepeatingPropertyDefinition tableProperty = new RepeatingPropertyDefinition("StockRemovals", this);
            // The row table is optional; with zero rows the loop in Execute does nothing and the
            // token passes straight on.
            tableProperty.DisplayName = ResourceStrings.RemoveStockStockRemovalsDisplayName();
            tableProperty.Description = ResourceStrings.RemoveStockStockRemovalsDescription();
            tableProperty.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            tableProperty.RequiredValue = false;

            // Two row groups are registered: the stock-removal group starts expanded and the
            // advanced options group starts collapsed, and each column below joins one of them
            // through CategoryName.
            string categoryGeneral = ResourceStrings.CategoryName_StockRemoval;
            tableProperty.Definitions.AddGroup(new PropertyGroup()
            {
                Name = categoryGeneral,
                Description = categoryGeneral,
                InitiallyExpanded = true
            });
            string categoryOperations = ResourceStrings.CategoryName_AdvancedOptions;
            tableProperty.Definitions.AddGroup(new PropertyGroup()
            {
                Name = categoryOperations,
                Description = categoryOperations,
                InitiallyExpanded = false
            });

            // (2) Stock Removal Type  
            EnumProperty enumStockRemovalType = new EnumProperty("StockRemovalType", typeof(DorvetecEnums.StockRemovalType));
            // This enum column is the switch for the other general columns: bin, material,
            // quantity and selection condition are tied to value 0, and the reservation reference
            // to value 1.
            enumStockRemovalType.DisplayName = ResourceStrings.RemoveStockStockRemovalTypeDisplayName();
            enumStockRemovalType.Description = ResourceStrings.RemoveStockStockRemovalTypeDescription();
            enumStockRemovalType.CategoryName = categoryGeneral;           
            enumStockRemovalType.DefaultString = DorvetecEnums.StockRemovalType.DirectedRemoval.ToString();

            // (2) StorageBinName  
            ElementReferenceProperty stringProperty1 = new ElementReferenceProperty("StorageBinName", typeof(StorageBinElement));
            // Bin and material are typed references (StorageBinElement, InventoryElement2) and are
            // not required; Execute skips the row without an error if either one fails to resolve.
            stringProperty1.DisplayName = ResourceStrings.RemoveStockStorageBinNameDisplayName();
            stringProperty1.Description = ResourceStrings.RemoveStockStorageBinNameDescription();
            stringProperty1.CategoryName = categoryGeneral;
            stringProperty1.DefaultString = string.Empty;
            stringProperty1.RequiredValue = false;
            ((PropertyDefinition)stringProperty1).SwitchProperty = enumStockRemovalType;
            stringProperty1.SwitchNumericCondition = DorvetecEnums.SwitchNumericConditions.Equal;
            stringProperty1.SetSwitchValue(0d);
            // (2) Material  
            ElementReferenceProperty stringProperty2 = new ElementReferenceProperty("MaterialName", typeof(InventoryElement2));
            stringProperty2.DisplayName = ResourceStrings.RemoveStockMaterialNameDisplayName();
            stringProperty2.Description = ResourceStrings.RemoveStockMaterialNameDescription();
            stringProperty2.CategoryName = categoryGeneral;
            stringProperty2.DefaultString = string.Empty;
            stringProperty2.RequiredValue = false;
            ((PropertyDefinition)stringProperty2).SwitchProperty = enumStockRemovalType;
            stringProperty2.SwitchNumericCondition = DorvetecEnums.SwitchNumericConditions.Equal;
            stringProperty2.SetSwitchValue(0d);
            // (2) Quantity  
            ExpressionProperty integerProperty1 = new ExpressionProperty("Quantity");
            // Quantity defaults to "1.0" and is read as a double, with no rounding applied in
            // Execute.
            integerProperty1.DisplayName = ResourceStrings.RemoveStockQuantityDisplayName();
            integerProperty1.Description = ResourceStrings.RemoveStockQuantityDescription();
            integerProperty1.CategoryName = categoryGeneral;
            integerProperty1.DefaultString = "1.0";
            ((PropertyDefinition)integerProperty1).SwitchProperty = enumStockRemovalType;
            integerProperty1.SwitchNumericCondition = DorvetecEnums.SwitchNumericConditions.Equal;
            ((PropertyDefinition)integerProperty1).SetSwitchValue(0d);
            // (2) Stock Quantity Selection Condition  
            ExpressionProperty integerProperty2 = new ExpressionProperty("StockQuantSelectionCondition");
            // Execute never evaluates this condition itself; it passes the handle, along with the
            // row index, to the storage bin's RemoveStock.
            integerProperty2.DisplayName = ResourceStrings.RemoveStockStockQuantSelectionConditionDisplayName();
            integerProperty2.Description = ResourceStrings.RemoveStockStockQuantSelectionConditionDescription();
            integerProperty2.CategoryName = categoryGeneral;
            integerProperty2.DefaultString = string.Empty;
            integerProperty2.RequiredValue = false;
            integerProperty2.SupportForeignStates = true;
            ((PropertyDefinition)integerProperty2).SwitchProperty = enumStockRemovalType;
            integerProperty2.SwitchNumericCondition = DorvetecEnums.SwitchNumericConditions.Equal;
            ((PropertyDefinition)integerProperty2).SetSwitchValue(0d);
            // (2) Stock reservation reference  
            StockReservationProperty objectProperty = new StockReservationProperty("StockReservationReference");
            // Only reservations whose stock type is Removal are consumed at run time; any other
            // type produces a property error on this column.
            objectProperty.DisplayName = ResourceStrings.RemoveStockStockReservationReferenceDisplayName();
            objectProperty.Description = ResourceStrings.RemoveStockStockReservationReferenceDescription();
            objectProperty.CategoryName = categoryGeneral;
            objectProperty.DefaultString = string.Empty;
            objectProperty.RequiredValue = false;
            objectProperty.SwitchProperty = enumStockRemovalType;
            objectProperty.SwitchNumericCondition = DorvetecEnums.SwitchNumericConditions.Equal;
            objectProperty.SetSwitchValue(1d);
            // (3) Skip Stock Removal Condition  
            ExpressionProperty integerProperty3 = new ExpressionProperty("SkipStockRemovalCondition");
            // The skip condition has no switch, so it applies to both removal types; it sits in
            // the advanced options group.
            integerProperty3.DisplayName = ResourceStrings.RemoveStockSkipStockRemovalConditionDisplayName();
            integerProperty3.Description = ResourceStrings.RemoveStockSkipStockRemovalConditionDescription();
            integerProperty3.CategoryName = categoryOperations;
            integerProperty3.DefaultString = string.Empty;
            integerProperty3.RequiredValue = false;
            // The Add order fixes the column positions that Execute passes to CreateHandle: 0
            // type, 1 bin, 2 material, 3 quantity, 4 selection condition, 5 reservation, 6 skip.
            // Reordering these calls would make the handles read the wrong cells.
            tableProperty.Definitions.Add((PropertyDefinition)enumStockRemovalType);
            tableProperty.Definitions.Add((PropertyDefinition)stringProperty1);
            tableProperty.Definitions.Add((PropertyDefinition)stringProperty2);
            tableProperty.Definitions.Add((PropertyDefinition)integerProperty1);
            tableProperty.Definitions.Add((PropertyDefinition)integerProperty2);
            tableProperty.Definitions.Add((PropertyDefinition)objectProperty);
            tableProperty.Definitions.Add((PropertyDefinition)integerProperty3);
            
            // This assignable reservation-reference state sits outside the row table;
            // SaveStockQuantity writes it, and Execute does not.
            StateReferenceProperty stateProperty = new StateReferenceProperty("SaveStockQuantReference");
            stateProperty.DisplayName = ResourceStrings.RemoveStockSaveStockQuantReferenceDisplayName();
            stateProperty.Description = ResourceStrings.RemoveStockSaveStockQuantReferenceDescription();
            stateProperty.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            stateProperty.DefaultString = string.Empty;
            stateProperty.RequiredValue = false;
            stateProperty.SetReferenceType(DorvetecEnums.StateReferenceType.ReservationReference);
            stateProperty.SetIsAssignable(true);

            //////////////////
            // Add them in order as defined above  
            //////////////////      
            this.GetRootPropertyGroup().Add((PropertyDefinition)tableProperty);
            this.GetRootPropertyGroup().Add((PropertyDefinition)stateProperty);

        } // Constructor 

        // 6 ) Create an instance of this step 
        public override ObjectInstance CreateInstance(string name)
        {
            // Each instance is built with the caller's name and this definition's Context.
            return new RemoveStockInstance(name, Context);
        } // Create Instance 

    } // Step 

    /// <summary>
    /// Runtime side of the stock removal step, holding the row table and the save state.
    /// </summary>
    internal class RemoveStockInstance : Definitions.SeededDefinitionBase<RemoveStockStep>
    {
        public RemoveStockInstance(string name, ServiceContainer context)
            : base(name, context)
        {
        }

        //3) Bind properties - assigns properties to the pointers 
        protected override void BindToPropertyInstances()
        {
            // Unlike the as-casts used elsewhere, these direct casts throw an InvalidCastException
            // if the property that is found has a different type.
            this.StockRemovalsProperty = (RepeatGroup)(object)propertyGroup.Find(p => p.Name == "StockRemovals", FactoryFlag.Flag0);
            this.SaveStockQuantReferenceProperty = (ConnectionArgument)(object)propertyGroup.Find(p => p.Name == "SaveStockQuantReference", FactoryFlag.Flag0);
            base.BindToPropertyInstances();
        }

        #region Properties

        //4) Property accessors 
        public Tables.RepeatGroup StockRemovalsProperty { get; private set; }
        public ConnectionArgument SaveStockQuantReferenceProperty { get; private set; }

        #endregion

        //5) Run Time execution Method for the Step
        public override void Execute(Definitions.TokenRunSpace2 c)
        {
            // The row count is taken once, before the loop, for this token's parent run space.
            int count = this.StockRemovalsProperty.GetRowCount((ExecutionContext)c, c.ParentRunSpace, (ElementRunSpace)null);

            for (int nIdx = 0; nIdx < count; ++nIdx)
            {
                // Each row gets its own ResolutionScope, which is disposed at the end of the
                // iteration, including when the skip condition continues the loop.
                using (ResolutionScope inputTableRow1 = this.StockRemovalsProperty.CreateRowScope(nIdx, (ExecutionContext)c, c.ParentRunSpace, (ElementRunSpace)null, StatisticsOption.Option0))
                {
                    ElementHandle<NumericExpression> skipCondition = inputTableRow1.CreateHandle<NumericExpression>(6);
                    // A skip value above 0.0 skips the row: 1 skips it, while 0 or any negative
                    // value does not.
                    if ((double)skipCondition.Resolve((ExecutionContext)c, c.ParentRunSpace, nIdx) > 0.0)
                        continue;

                    ElementHandle<EnumGridProperty> removalTypeHandle = inputTableRow1.CreateHandle<EnumGridProperty>(0);
                    // Every type other than DirectedRemoval falls to the reservation branch.
                    DorvetecEnums.StockRemovalType stockRemovalType = (DorvetecEnums.StockRemovalType)removalTypeHandle.ResolveEnum(c, c.ParentRunSpace, nIdx);
                    if (stockRemovalType == DorvetecEnums.StockRemovalType.DirectedRemoval)
                    {
                        StorageRunSpaceBase storageBin = ElementResolver.ResolveSpecificElementByProperty<StorageRunSpaceBase, ElementPropertyInstance>((ExecutionContext)c, inputTableRow1.CreateHandle<ElementPropertyInstance>(1), nIdx, false, false);
                        InventoryRunSpace material = ElementResolver.ResolveSpecificElementByProperty<InventoryRunSpace, ElementPropertyInstance>((ExecutionContext)c, inputTableRow1.CreateHandle<ElementPropertyInstance>(2), nIdx, false, false);
                        ElementHandle<NumericExpression> quantityHandle = inputTableRow1.CreateHandle<NumericExpression>(3);
                        // The quantity is evaluated before the null check on bin and material, so
                        // it is computed even for a row that is then skipped.
                        double quantity = (double)quantityHandle.Resolve((ExecutionContext)c, c.ParentRunSpace, nIdx);
                        ElementHandle<NumericExpression> selectionCondition = inputTableRow1.CreateHandle<NumericExpression>(4);
                        if (storageBin != null && material != null)
                        {
                            // The row index travels with the selection-condition handle into the
                            // bin's RemoveStock.
                            storageBin.RemoveStock(c, material, quantity, selectionCondition, nIdx);
                        }
                    }
                    else
                    {
                        ElementHandle<StockReference> reservationHandle = inputTableRow1.CreateHandle<StockReference>(5);
                        // A reservation that does not resolve skips the row without an error.
                        StockReservation reservation = reservationHandle.ResolveStockReservation(c, c.ParentRunSpace, nIdx);
                        if (reservation != null)
                        {
                            if (reservation.GetStockType() == Dorvetec.Engine.Materials.Storage.StockReservationType.Removal)
                            {
                                // Consumption goes through the storage bin reached from the
                                // reservation's stock quant.
                                reservation.GetStockQuant().StorageBin().ConsumeRequest(c, reservation);
                            }
                            else
                            {
                                // The error is reported against the reservation column's target
                                // property and includes the actual stock type.
                                ErrorReporter.ReportPropertyError((ExecutionContext)c, reservationHandle.GetTarget(), string.Format(ResourceStrings.ErrorRemoveStockStepInvalidStockReservationType(), (object)reservation.GetStockType()));
                            }
                        }
                    }
                }
            }

            //// Yield to the next step in the activity logic            
            PrimaryExit.Execute(c, true);

        } // Execute 

        /// <summary>
        /// Writes args, cast to ElementRunSpace, into the SaveStockQuantReference state when it
        /// resolves with status 0, then spawns a token through the alternate exit if that exit has
        /// a destination.
        /// </summary>
        internal void SaveStockQuantity(Definitions.TokenRunSpace2 token, ExecutionArgs args)
        {
            VariableBinding binding = ElementResolver.ResolveStateOfType((ExecutionContext)token, this.SaveStockQuantReferenceProperty, ElementResolver.StateValueDataType.ObjectOrElementReference);
            if ((int)binding.GetStatus() == 0)
                StateAssignmentHelper.AssignStateVariable(token, new ElementHandle<ConnectionArgument>(this.SaveStockQuantReferenceProperty), binding, (ExpressionValue)(ElementRunSpace)args);

            if (AlternateExit.HasDestination())
            {
                // The spawned token takes the given token's parent override, data source parent,
                // pending transfer, allocation and table row references; the given token itself is
                // not sent to any exit here.
                TokenRunSpace2 succeededProcess = token.GetOwner().SpawnToken(token, (ModelStep)this, token.ParentOverride, token.DataSourceParent, token.GetPendingTransfer(), token.Allocation, token.tableRowReferences);

                AlternateExit.Execute(succeededProcess, true);
            }
        }
    } // Step Behavior 
} // Namespace
