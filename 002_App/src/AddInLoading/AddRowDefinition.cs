/*
 * Defines the AddRow step. The constructor sets the step name and description and registers five
 * properties. CreateInstance gives each placed step an AddRowInstance that shares this
 * definition's context. The properties are an object-type choice, an object-or-element reference
 * switched by that choice, a table name, a key column value expression and an add-row condition.
 * AddRowInstance finds these properties by their exact names, so a rename here must be matched
 * there.
 */
using Bindings;
using Constraints;
using DataTable2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using Resources2;
using Dorvetec.DorvetecEnums;
using Storage;
using TableDefinition2 = Tables.TableDefinition2;

namespace AddInLoading
{
  internal class AddRowDefinition : Definitions.SingletonStepDefinition<AddRowDefinition>
  {
    /// <summary>
    /// The base constructor gets a null name tuple, where AddStockDefinition passes ("Added", "",
    /// "").
    /// </summary>
    public AddRowDefinition(ServiceContainer projectContext)
      : base("AddRow", projectContext, default((string, string, string)?))
    {
      this.SetDescription(ResourceStrings.StepDescriptionAddRow());
      // Defaults to ObjectReference. In AddRowInstance.Execute, any value other than ObjectElement
      // makes the step resolve ObjectOrElement instead of using the running token.
      EnumProperty objectType = new EnumProperty("ObjectType", typeof (SetTableObjectType))
      {
        DisplayName = ResourceStrings.AddRowObjectTypeDisplayName(),
        Description = ResourceStrings.AddRowObjectTypeDescription(),
        CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
        DefaultString = SetTableObjectType.ObjectReference.ToString()
      };
      ElementReferenceProperty objectOrElement = new ElementReferenceProperty("ObjectOrElement")
      {
        DisplayName = ResourceStrings.AddRowObjectOrElementDisplayName(),
        Description = ResourceStrings.AddRowObjectOrElementDescription(),
        CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      ((PropertyDefinition) objectOrElement).SwitchProperty = (NumericProperty) objectType;
      // Ties ObjectOrElement to ObjectType through the switch mechanism, with switch value 3.0.
      objectOrElement.SetSwitchValue(3.0);
      // TableName and KeyColumnValue go in the basic-logic category; the other three are advanced
      // options.
      TableDefinition2 tableName = new TableDefinition2("TableName")
      {
        DisplayName = ResourceStrings.AddRowTableNameDisplayName(),
        Description = ResourceStrings.AddRowTableNameDescription(),
        CategoryName = ResourceStrings.CategoryName_BasicLogic,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      ExpressionProperty keyColumnValue = new ExpressionProperty("KeyColumnValue")
      {
        DisplayName = ResourceStrings.AddRowKeyColumnValueDisplayName(),
        Description = ResourceStrings.AddRowKeyColumnValueDescription(),
        CategoryName = ResourceStrings.CategoryName_BasicLogic,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      // Execute skips the add only when this condition has a value (HasValueFor above zero) and
      // that value evaluates to zero.
      ExpressionProperty addRowCondition = new ExpressionProperty("AddRowCondition")
      {
        DisplayName = ResourceStrings.AddRowAddRowConditionDisplayName(),
        Description = ResourceStrings.AddRowAddRowConditionDescription(),
        CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      // Each property joins the root group under the name that
      // AddRowInstance.BindToPropertyInstances looks up.
      this.GetRootPropertyGroup().Add(objectType);
      this.GetRootPropertyGroup().Add(objectOrElement);
      this.GetRootPropertyGroup().Add(tableName);
      this.GetRootPropertyGroup().Add(keyColumnValue);
      this.GetRootPropertyGroup().Add(addRowCondition);
    }

    /// <summary>
    /// The new instance binds to the properties registered above when it binds its property
    /// instances.
    /// </summary>
    public override ObjectInstance CreateInstance(string suffixGuid)
    {
      return new AddRowInstance(suffixGuid, this.Context);
    }
  }
}
