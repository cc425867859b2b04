/*
 * Defines and runs the ClearStatistics step, which resets statistics either for all site objects
 * or for a listed set of objects or elements. ClearStatisticsStep declares the mode enum and a
 * repeating list that applies only in one mode. ClearStatisticsStepInstance binds both by name and
 * resolves each listed row. It then calls Initialize(false, true) on the whole site or on each
 * resolved element before sending the token on.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Localization;
using Properties;
using Dorvetec.Containers;
using Resources2;
using Constraints;
using Hosting;
using ModelElements;
using Storage;
using Properties2;
using Bindings;
using Calendars;
using AllocationModel;
using DataTable2;
using Xml;
using ComponentExtensions;
using Descriptors;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ElementPropertyInstance = LogExpressions.ElementPropertyInstance;
using ElementReferenceProperty = LogExpressions.ElementReferenceProperty;
using RepeatGroup = Tables.RepeatGroup;

namespace AddInLoading
{
    [StepCategory("Regular")]
    internal class ClearStatisticsStep : Definitions.SingletonStepDefinition<ClearStatisticsStep>
    {
        public ClearStatisticsStep(ServiceContainer stepSchema)
            : base("ClearStatistics", stepSchema, null)
        {
            SetDescription(ResourceStrings.StepDescriptionClearStatistics());
            // The mode defaults to ObjectsAndElements. Execute treats that mode as clearing the
            // whole site and ignores the list.
            EnumProperty enumProperty = new EnumProperty("ClearStatisticsType", typeof(ClearStatisticsType))
            {
                DisplayName = ResourceStrings.ClearStatisticsClearStatisticsTypeDisplayName,
                Description = ResourceStrings.ClearStatisticsClearStatisticsTypeDescription,
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = ClearStatisticsType.ObjectsAndElements.ToString()
            };
            // The list of targets is optional. It applies only when the mode switch equals 1
            // exactly, as set by SwitchNumericCondition and SetSwitchValue below.
            RepeatingPropertyDefinition value = new RepeatingPropertyDefinition("ObjectsOrElements", this)
            {
                DisplayName = ResourceStrings.ClearStatisticsObjectsOrElementsDisplayName,
                Description = ResourceStrings.ClearStatisticsObjectsOrElementsDescription,
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                RequiredValue = false
            };
            ((PropertyDefinition)value).SwitchProperty = (NumericProperty)enumProperty;
            value.SwitchNumericCondition = SwitchNumericConditions.Equal;
            value.SetSwitchValue(1d);
            // Each row of the repeating group holds this single reference, which Execute reads as
            // column 0 of the row scope.
            ElementReferenceProperty elementReference = new ElementReferenceProperty("ObjectsOrElementsObjectOrElement")
            {
                DisplayName = ResourceStrings.ClearStatisticsObjectOrElementDisplayName,
                Description = ResourceStrings.ClearStatisticsObjectOrElementDescription,
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            elementReference.DisplayJustObjectInstanceSelections = false;
            value.Definitions.Add(elementReference);
            GetRootPropertyGroup().Add(enumProperty);
            GetRootPropertyGroup().Add(value);
        }

        /// <summary>
        /// Each placed step gets its own instance, which shares this definition's Context.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new ClearStatisticsStepInstance(name, Context);
        }
    }

    internal class ClearStatisticsStepInstance : Definitions.SeededDefinitionBase<ClearStatisticsStep>
    {
        private EnumGridProperty clearStatisticsTypeProperty;
        private Tables.RepeatGroup objectsOrElementsProperty;
        public ClearStatisticsStepInstance(string name, ServiceContainer stepSchema) : base(name, stepSchema)
        {
        }

        /// <summary>
        /// Both fields come from name lookups that match the strings in ClearStatisticsStep. A
        /// missing or differently typed property leaves its field null.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            this.clearStatisticsTypeProperty = (object)propertyGroup.Find(property => property.Name == "ClearStatisticsType", FactoryFlag.Flag0) as EnumGridProperty;
            this.objectsOrElementsProperty = (object)propertyGroup.Find(property => property.Name == "ObjectsOrElements", FactoryFlag.Flag0) as RepeatGroup;
            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetClearStatisticsTypeProperty() => this.clearStatisticsTypeProperty;

        public Tables.RepeatGroup GetObjectsOrElementsProperty() => this.objectsOrElementsProperty;

        /// <summary>
        /// When loading a file older than version 123, a value saved under the name
        /// RepeatingObjectOrElement (compared ignoring case) goes to the first cell of the last row
        /// of the repeating group. A row must therefore already exist when this runs. Any other
        /// name, or a newer file, goes to the base lookup.
        /// </summary>
        public override PropertyInstance GetPropertyForLoad(string variableName, XmlReadContext reader) => reader.GetFileVersion() < 123 && StringExtensions.IsSameIgnoreCaseAlt(variableName, "RepeatingObjectOrElement") ? (PropertyInstance)this.GetObjectsOrElementsProperty().Rows[this.GetObjectsOrElementsProperty().Rows.Count - 1][0] : base.GetPropertyForLoad(variableName, reader);

        public override void Execute(Definitions.TokenRunSpace2 parent)
        {
            // The mode is evaluated for each token against its parent run space.
            // ObjectsAndElements clears the site objects run space as a whole, and any other value
            // walks the list.
            if ((ClearStatisticsType)(object)this.GetClearStatisticsTypeProperty().GetEnumValue((ExecutionContext)parent, parent.ParentRunSpace) == ClearStatisticsType.ObjectsAndElements)
            {
                if (parent.TraceFlag)
                {
                    string str = string.Format(ResourceStrings.TraceClearStatisticsStepClearingStatistics(), (object)((ElementRunSpace)parent).GetRunContext().SiteObjectsRunSpace().HierarchicalName);
                    parent.traceMethod(parent, ScopeKind.Scope0, str);
                }
                ((ElementRunSpace)parent).GetRunContext().SiteObjectsRunSpace().Initialize(false, true);
            }
            else
            {
                // The row count is taken once before the loop. An empty list clears nothing, and
                // the token still exits.
                int num = this.GetObjectsOrElementsProperty().GetRowCount((ExecutionContext)parent, parent.ParentRunSpace, (ElementRunSpace)null);
                for (int index = 0; index < num; ++index)
                {
                    // Each row gets its own resolution scope, which the using block disposes
                    // before the next row. The row index is passed on for resolution.
                    using (ResolutionScope scope = this.GetObjectsOrElementsProperty().CreateRowScope(index, (ExecutionContext)parent, parent.ParentRunSpace, (ElementRunSpace)null, StatisticsOption.Option0))
                        this.ClearObjectOrElementStatistics(parent, scope.CreateHandle<ElementPropertyInstance>(0), index);
                }
            }
            // The token leaves by the primary exit in both modes, whether or not anything was
            // cleared.
            PrimaryExit.Execute(parent, false);
        }

        /// <summary>
        /// Resolves the row's reference to an element run space. A null result skips the row with
        /// no trace or error. Otherwise the element's statistics are reset with the same
        /// Initialize(false, true) call used for the whole site.
        /// </summary>
        private void ClearObjectOrElementStatistics(Definitions.TokenRunSpace2 parent, ElementHandle<LogExpressions.ElementPropertyInstance> objectOrElementPropertyInstance, int index)
        {
            ElementRunSpace element = ElementResolver.ResolveSpecificElementByProperty<ElementRunSpace, ElementPropertyInstance>((ExecutionContext)parent, objectOrElementPropertyInstance, index, true, false);
            if (element == null)
                return;
            if (parent.TraceFlag)
            {
                string str = string.Format(ResourceStrings.TraceClearStatisticsStepClearingStatistics(), (object)element.HierarchicalName);
                parent.traceMethod(parent, ScopeKind.Scope0, str);
            }
            element.Initialize(false, true);
        }
    }
}
