/*
 * Defines the AddStock step. It has a repeating StockAdditions property, where each row describes
 * one stock addition, and a root-level SaveStockQuantReference state reference. Each row holds a
 * StockAdditionType choice whose switch settings pick between two sets of entries. One set is a
 * storage bin, a material, a quantity and a quant selection condition; the other is a stock
 * reservation. Each row also has a skip condition in a collapsed advanced-options group.
 * AddStockInstance reads row entries by position, so the order of the repeating Add calls must
 * match the handle indices it uses.
 */
using App.Inventory;
using Bindings;
using Constraints;
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using Resources2;
using Dorvetec.DorvetecEnums;
using Experimentation;
using Storage;
using StateReferenceProperty = Definitions.StateReferenceProperty;
using StockReservationProperty = Allocation.StockReservationProperty;

namespace AddInLoading
{
  [Dorvetec.Containers.StepCategory("Regular")]
  internal class AddStockDefinition : Definitions.SingletonStepDefinition<AddStockDefinition>
  {
    /// <summary>
    /// The base gets the name tuple ("Added", "", ""), and the default exit is renamed Original.
    /// AddStockInstance.FinalizeExecution uses the alternate exit only when it has a destination.
    /// </summary>
    public AddStockDefinition(ServiceContainer projectContext)
      : base("AddStock", projectContext, ("Added", "", ""))
    {
      this.SetDescription(ResourceStrings.StepDescriptionAddStock());
      this.GetExitConnector().Name = "Original";
      RepeatingPropertyDefinition tz = new RepeatingPropertyDefinition("StockAdditions", this){DisplayName = ResourceStrings.AddStockStockAdditionsDisplayName(), Description = ResourceStrings.AddStockStockAdditionsDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, RequiredValue = false};
      // pe2 and pe4 are aliases of pe1 and pe3. The first group starts expanded and the advanced
      // group collapsed. Properties join a group by setting CategoryName to the group's Name.
      PropertyGroup pe1 = new PropertyGroup();
      pe1.Name = ResourceStrings.CategoryName_StockAddition;
      pe1.Description = ResourceStrings.CategoryName_StockAddition;
      PropertyGroup pe2 = pe1;
      pe2.InitiallyExpanded = true;
      tz.Definitions.AddGroup(pe2);
      PropertyGroup pe3 = new PropertyGroup();
      pe3.Name = ResourceStrings.CategoryName_AdvancedOptions;
      pe3.Description = ResourceStrings.CategoryName_AdvancedOptions;
      pe3.InitiallyExpanded = false;
      PropertyGroup pe4 = pe3;
      tz.Definitions.AddGroup(pe4);
      // Row index 0, defaulting to StorageBin. AddStockInstance treats any other value as the
      // stock-reservation path.
      EnumProperty wp = new EnumProperty("StockAdditionType", typeof (StockAdditionType))
      {
        DisplayName = ResourceStrings.AddStockStockAdditionTypeDisplayName(),
        Description = ResourceStrings.AddStockStockAdditionTypeDescription(),
        CategoryName = pe2.Name,
        DefaultString = StockAdditionType.StorageBin.ToString()
      };
      // The storage bin, material, quantity and selection condition share switch value 0.0 on
      // StockAdditionType, while the reservation reference uses 1.0. All of them use
      // SwitchNumericConditions.None.
      ElementReferenceProperty sWstorageBin = new ElementReferenceProperty("StorageBinName", typeof (StorageBinElement))
      {
        DisplayName = ResourceStrings.AddStockStorageBinNameDisplayName(),
        Description = ResourceStrings.AddStockStorageBinNameDescription(),
        CategoryName = pe2.Name,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      ((PropertyDefinition) sWstorageBin).SwitchProperty = (NumericProperty) wp;
      sWstorageBin.SwitchNumericCondition = SwitchNumericConditions.None;
      sWstorageBin.SetSwitchValue(0.0);
      ElementReferenceProperty sWmaterial = new ElementReferenceProperty("MaterialName", typeof (InventoryElement2))
      {
        DisplayName = ResourceStrings.AddStockMaterialNameDisplayName(),
        Description = ResourceStrings.AddStockMaterialNameDescription(),
        CategoryName = pe2.Name,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      ((PropertyDefinition) sWmaterial).SwitchProperty = (NumericProperty) wp;
      sWmaterial.SwitchNumericCondition = SwitchNumericConditions.None;
      sWmaterial.SetSwitchValue(0.0);
      // Defaults to 1.0. Execute resolves it to a double and passes it to PutawayStock as the
      // amount.
      ExpressionProperty wr = new ExpressionProperty("Quantity")
      {
        DisplayName = ResourceStrings.AddStockQuantityDisplayName(),
        Description = ResourceStrings.AddStockQuantityDescription(),
        CategoryName = pe2.Name,
        DefaultString = "1.0"
      };
      ((PropertyDefinition) wr).SwitchProperty = (NumericProperty) wp;
      wr.SwitchNumericCondition = SwitchNumericConditions.None;
      ((PropertyDefinition) wr).SetSwitchValue(0.0);
      // The only entry with SupportForeignStates set. Execute does not evaluate it directly; it
      // passes its handle (index 4) to PutawayStock.
      ExpressionProperty quantSelCond = new ExpressionProperty("StockQuantSelectionCondition")
      {
        DisplayName = ResourceStrings.AddStockStockQuantSelectionConditionDisplayName(),
        Description = ResourceStrings.AddStockStockQuantSelectionConditionDescription(),
        CategoryName = pe2.Name,
        DefaultString = string.Empty,
        RequiredValue = false,
        SupportForeignStates = true
      };
      ((PropertyDefinition) quantSelCond).SwitchProperty = (NumericProperty) wp;
      quantSelCond.SwitchNumericCondition = SwitchNumericConditions.None;
      ((PropertyDefinition) quantSelCond).SetSwitchValue(0.0);
      // Row index 5. Execute reads it as a stock reservation when the row's type is not
      // StorageBin.
      StockReservationProperty sw1 = new StockReservationProperty("StockReservationReference")
      {
        DisplayName = ResourceStrings.AddStockStockReservationReferenceDisplayName(),
        Description = ResourceStrings.AddStockStockReservationReferenceDescription(),
        CategoryName = pe2.Name,
        DefaultString = string.Empty,
        RequiredValue = false,
        SwitchProperty = (NumericProperty) wp,
        SwitchNumericCondition = SwitchNumericConditions.None
      };
      sw1.SetSwitchValue(1.0);
      // Row index 6. Execute skips the whole row when this evaluates above zero. Unlike the five
      // entries before it, it has no switch settings.
      ExpressionProperty wr2 = new ExpressionProperty("SkipStockAdditionCondition")
      {
        DisplayName = ResourceStrings.AddStockSkipStockAdditionConditionDisplayName(),
        Description = ResourceStrings.AddStockSkipStockAdditionConditionDescription(),
        CategoryName = pe4.Name,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      // These Add calls fix row indices 0 to 6, which AddStockInstance.Execute passes to
      // CreateHandle. Reordering them would make it read the wrong entries.
      tz.Definitions.Add(wp);
      tz.Definitions.Add(sWstorageBin);
      tz.Definitions.Add(sWmaterial);
      tz.Definitions.Add(wr);
      tz.Definitions.Add(quantSelCond);
      tz.Definitions.Add(sw1);
      tz.Definitions.Add(wr2);
      // Sits at the root, outside the repeating rows. It is set up as an assignable SetState
      // reference so FinalizeExecution can assign the resulting element to it.
      StateReferenceProperty saveReference = new StateReferenceProperty("SaveStockQuantReference"){
        DisplayName = ResourceStrings.AddStockSaveStockQuantReferenceDisplayName(),
        Description = ResourceStrings.AddStockSaveStockQuantReferenceDescription(),
        CategoryName = ResourceStrings.CategoryName_BasicLogic,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      saveReference.SetReferenceType(StateReferenceType.SetState);
      saveReference.SetIsAssignable(true);
      this.GetRootPropertyGroup().Add(tz);
      this.GetRootPropertyGroup().Add(saveReference);
    }

    public override ObjectInstance CreateInstance(string suffixGuid)
    {
      return new AddStockInstance(suffixGuid, this.Context);
    }
  }
}
