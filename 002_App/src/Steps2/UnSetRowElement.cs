/*
 * Defines the "UnSetRow" step type and builds its property schema. The constructor creates a table
 * type choice, a repeating list of table names that depends on it, an object type choice, an
 * object-or-element reference that depends on that, and a condition expression. It then adds all
 * five to the root property group. CreateInstance produces an UnSetRowStep instance that carries
 * this schema.
 */
using Tables;
namespace Steps2
{
    using Bindings;
    using Constraints;
    using DataTable2;
    using Definitions;
    using Localization;
    using LogExpressions;
    using ModelElements;
    using Storage;

    internal class UnSetRowElement : SingletonStepDefinition<UnSetRowElement>
    {
        public UnSetRowElement(ServiceContainer services)
            : base("UnSetRow", services, null)
        {
            this.SetDescription(ResourceStrings.StepDescriptionUnSetRow());
            EnumProperty tableTypeProperty = new EnumProperty("TableType", typeof(Dorvetec.DorvetecEnums.UnSetRowTableType))
            {
                DisplayName = ResourceStrings.UnSetRowTableTypeDisplayName(),
                Description = ResourceStrings.UnSetRowTableTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = default(Dorvetec.DorvetecEnums.UnSetRowTableType).ToString()
            };

            RepeatingPropertyDefinition tableNamesProperty = new RepeatingPropertyDefinition("TableNames", this)
            {
                DisplayName = ResourceStrings.UnSetRowTableNamesDisplayName(),
                Description = ResourceStrings.UnSetRowTableNamesDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic
            };

            // The table name list is tied to TableType, so it is governed by that property's value
            // 1 instead of standing on its own.
            tableNamesProperty.SwitchProperty = tableTypeProperty;
            tableNamesProperty.SetSwitchValue(1d);
            tableNamesProperty.RequiredValue = false;
            TableDefinition2 tableNameProperty = new TableDefinition2("TableName")
            {
                DisplayName = ResourceStrings.UnSetRowTableNameDisplayName(),
                Description = ResourceStrings.UnSetRowTableNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };

            // Each row of the repeating group holds a single table name, which may be left empty.
            tableNamesProperty.Definitions.Add(tableNameProperty);
            EnumProperty objectTypeProperty = new EnumProperty("ObjectType", typeof(Dorvetec.DorvetecEnums.UnSetRowObjectType))
            {
                DisplayName = ResourceStrings.UnSetRowObjectTypeDisplayName(),
                Description = ResourceStrings.UnSetRowObjectTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = Dorvetec.DorvetecEnums.SetTableObjectType.ThisObject.ToString()
            };

            ElementReferenceProperty objectOrElementProperty = new ElementReferenceProperty("ObjectOrElement")
            {
                DisplayName = ResourceStrings.UnSetRowObjectOrElementDisplayName(),
                Description = ResourceStrings.UnSetRowObjectOrElementDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = string.Empty,
                RequiredValue = false
            };

            objectOrElementProperty.SwitchProperty = objectTypeProperty;
            // The object-or-element reference is tied to ObjectType in the same way, through value
            // 3.
            objectOrElementProperty.SetSwitchValue(3d);
            ExpressionProperty conditionProperty = new ExpressionProperty("UnSetRowCondition")
            {
                DisplayName = ResourceStrings.UnSetRowUnSetRowConditionDisplayName(),
                Description = ResourceStrings.UnSetRowUnSetRowConditionDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = string.Empty,
                RequiredValue = false
            };

            // The five properties are added to the root group in this order.
            this.GetRootPropertyGroup().Add(tableTypeProperty);
            this.GetRootPropertyGroup().Add(tableNamesProperty);
            this.GetRootPropertyGroup().Add(objectTypeProperty);
            this.GetRootPropertyGroup().Add(objectOrElementProperty);
            this.GetRootPropertyGroup().Add(conditionProperty);
        }

        /// <summary>
        /// Every call returns a new UnSetRowStep with the given name, built on this definition's
        /// context.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new UnSetRowStep(name, this.Context);
        }
    }
}
