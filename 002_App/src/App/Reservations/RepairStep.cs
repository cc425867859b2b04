/*
 * Defines a step that hands a token to a failure element's repair handling. The failure is named
 * by an optional reference property, and a wait-action enum property defaults to Block. RepairStep
 * builds both properties and creates RepairInstance objects. Each instance binds those properties
 * by name in BindToPropertyInstances before Execute or GetSummary read them. At run time, if no
 * failure resolves, the token leaves through the primary exit; otherwise the resolved failure
 * takes the token together with the evaluated wait action.
 */
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using AllocationModel;
using Bindings;
using Constraints;
using Localization;
using LogExpressions;
using Properties;
using Resources2;
using Storage;

namespace App.Reservations
{
    [StepCategory("Regular")]
    class RepairStep : Definitions.SingletonStepDefinition<RepairStep>
    {
        public RepairStep(ServiceContainer services)
            : base("Repair", services, null)
        {
            this.SetDescription(ResourceStrings.StepDescriptionRepair());
            // RequiredValue is false and the default is empty, so the step can be saved with no
            // failure; Execute then routes the token straight to the primary exit.
            var failureName = new ElementReferenceProperty("FailureName", typeof(FailureElement))
            {
                DisplayName = ResourceStrings.RepairFailureNameDisplayName(),
                Description = ResourceStrings.RepairFailureNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty
                ,
                RequiredValue = false
            };
            var tokenWaitAction = new EnumProperty("TokenWaitAction", typeof(RepairTokenWaitAction))
            {
                DisplayName = ResourceStrings.RepairTokenWaitActionDisplayName(),
                Description = ResourceStrings.RepairTokenWaitActionDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = RepairTokenWaitAction.Block.ToString()
            };
            // The names given here must match the strings RepairInstance searches for, or its `as`
            // casts leave the bound fields null.
            this.GetRootPropertyGroup().Add(failureName);
            this.GetRootPropertyGroup().Add(tokenWaitAction);
        }
        /// <summary>
        /// Every instance is built with this definition's Context as its service container.
        /// </summary>
        public override ObjectInstance CreateInstance(string name) { return new RepairInstance(name, this.Context); }
    }

    class RepairInstance : Definitions.SeededDefinitionBase<RepairStep>
    {
        private ElementPropertyInstance failureName;
        private EnumGridProperty tokenWaitAction;
        public RepairInstance(string name, ServiceContainer services) : base(name, services) { }
        protected override void BindToPropertyInstances()
        {
            // Lookup is by the exact property name, and the `as` cast yields null if the found
            // property has another type.
            this.FailureName = propertyGroup.Find(property => property.Name == "FailureName", FactoryFlag.Flag0) as ElementPropertyInstance;
            this.TokenWaitAction = propertyGroup.Find(property => property.Name == "TokenWaitAction", FactoryFlag.Flag0) as EnumGridProperty;
            base.BindToPropertyInstances();
        }
        public ElementPropertyInstance FailureName
        {
            get { return this.failureName; }
            private set { this.failureName = value; }
        }
        public EnumGridProperty TokenWaitAction
        {
            get { return this.tokenWaitAction; }
            private set { this.tokenWaitAction = value; }
        }
        /// <summary>
        /// The summary is the unresolved raw text of the failure reference, so an unset step shows
        /// an empty summary.
        /// </summary>
        public override string GetSummary() { return this.FailureName.RawValue; }
        public override void Execute(Definitions.TokenRunSpace2 context)
        {
            FailureRunSpace failure = ElementResolver.ResolveSpecificElement<FailureRunSpace>(context, this.FailureName, false, false);
            // Only this branch calls the primary exit; when a failure resolves, Execute does not
            // move the token on itself.
            if (failure == null) { PrimaryExit.Execute(context, false); return; }
            // The wait action is evaluated per run against the token and its parent run space, so
            // it can differ between tokens.
            var action = (RepairTokenWaitAction)this.TokenWaitAction.GetEnumValue(context, context.ParentRunSpace);
            failure.HandleRepairToken(context, action);
        }
    }
}
