/*
 * Defines the "RemoveRows" step type. Its constructor builds four editable properties: a table
 * name, a removal type, an object type and an object-or-element reference. These are chained so
 * that each later one is switched by the value of an earlier one. All four are added to the root
 * property group. The step's run behavior comes from the instance it creates.
 */
namespace App.Reservations
{
    internal class RemoveRowsStep : Definitions.SingletonStepDefinition<RemoveRowsStep>
    {
        public RemoveRowsStep(Constraints.ServiceContainer services) : base("RemoveRows", services, null)
        {
            this.SetDescription(global::Localization.ResourceStrings.StepDescriptionRemoveRows());
            // The table name is optional and defaults to empty, so the step can be placed without
            // choosing a table first.
            Tables.TableDefinition2 tableName = new Tables.TableDefinition2("TableName");
            tableName.Description = global::Localization.ResourceStrings.RemoveRowsTableNameDescription();
            tableName.DisplayName = global::Localization.ResourceStrings.RemoveRowsTableNameDisplayName();
            tableName.CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic;
            tableName.DefaultString = (string.Empty);
            tableName.RequiredValue = false;
            // The removal type is an enum property over the remove-rows type enum, and it defaults
            // to its AllRows member.
            Storage.EnumProperty removalType = new Storage.EnumProperty("RemovalType", typeof(Dorvetec.DorvetecEnums.RemoveRowsType));
            removalType.DisplayName = global::Localization.ResourceStrings.RemoveRowsRemovalTypeDisplayName();
            removalType.Description = global::Localization.ResourceStrings.RemoveRowsRemovalTypeDescription();
            removalType.CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic;
            removalType.DefaultString = (Dorvetec.DorvetecEnums.RemoveRowsType.AllRows.ToString());
            // The object type sits under advanced options. Just below, it is switched by
            // removalType with a switch value of 1. To set this, removalType is cast to a numeric
            // property.
            Storage.EnumProperty objectType = new Storage.EnumProperty("ObjectType", typeof(Dorvetec.DorvetecEnums.RemoveRowsObjectType));
            objectType.DisplayName = global::Localization.ResourceStrings.RemoveRowsObjectTypeDisplayName();
            objectType.Description = global::Localization.ResourceStrings.RemoveRowsObjectTypeDescription();
            objectType.CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions;
            objectType.DefaultString = (Dorvetec.DorvetecEnums.RemoveRowsObjectType.AssociatedObject.ToString());
            ((Properties2.PropertyDefinition)objectType).SwitchProperty = (ModelElements.NumericProperty)removalType;
            ((Properties2.PropertyDefinition)objectType).SetSwitchValue(1d);
            // The object-or-element reference is optional. It is switched in turn by objectType
            // with a switch value of 3, so it sits two levels down the switch chain.
            LogExpressions.ElementReferenceProperty objectOrElement = new LogExpressions.ElementReferenceProperty("ObjectOrElement");
            objectOrElement.DisplayName = global::Localization.ResourceStrings.RemoveRowsObjectOrElementDisplayName();
            objectOrElement.Description = global::Localization.ResourceStrings.RemoveRowsObjectOrElementDescription();
            objectOrElement.CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions;
            objectOrElement.DefaultString = (string.Empty);
            objectOrElement.RequiredValue = false;
            ((Properties2.PropertyDefinition)objectOrElement).SwitchProperty = (ModelElements.NumericProperty)objectType;
            objectOrElement.SetSwitchValue(3d);
            // The properties are added to the root group in declaration order.
            GetRootPropertyGroup().Add(tableName);
            GetRootPropertyGroup().Add(removalType);
            GetRootPropertyGroup().Add(objectType);
            GetRootPropertyGroup().Add(objectOrElement);
        }
        public override Bindings.ObjectInstance CreateInstance(string name)
        {
            // Each run-time instance gets the given name and this definition's Context.
            return new RemoveRowsInstance(name, Context);
        }
    }
}
