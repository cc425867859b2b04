/*
 * Removes a population agent from the model and routes the token to an OK or a Failed exit. The
 * definition declares which object to destroy and whether to record its statistics: by default the
 * associated object, or else one named in EntityObject. DestroyStep binds to those property
 * instances. In Execute it resolves the target, checks that it can be destroyed, and picks the
 * exit.
 */
using AllocationModel;
using Bindings;
using Constraints;
using Hosting;
using Localization;
using Properties;
using Properties2;
using Resources2;
using Storage;
using Textures;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using LogExpressions;

namespace Steps
{
    [StepCategory("Common Steps")]
    class DestroyStepDefinition : Definitions.SingletonStepDefinition<DestroyStepDefinition>
    {
        /// <summary>
        /// The tuple passed to the base adds the Failed exit, and the default exit connector is
        /// then renamed OK with its own display text.
        /// </summary>
        public DestroyStepDefinition(ServiceContainer context) : base("Destroy", context, ("Failed", ResourceStrings.DestroyFailedExitDisplayName, ResourceStrings.DestroyFailedExitDescription))
        {
            this.SetDescription(ResourceStrings.StepDescriptionDestroy());
            GetExitConnector().Name = "OK";
            GetExitConnector().Description = ResourceStrings.DestroyOkExitDescription;
            GetExitConnector().DisplayName = ResourceStrings.DestroyOkExitDisplayName;

            // DestroyType is required and defaults to AssociatedObject; EntityObject below is
            // optional and tied to it with switch value 2.
            EnumProperty merged = new EnumProperty("DestroyType", typeof(DestroyType));
            merged.DisplayName = ResourceStrings.DestroyDestroyTypeDisplayName;
            merged.Description = ResourceStrings.DestroyDestroyTypeDescription;
            merged.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            merged.DefaultString = DestroyType.AssociatedObject.ToString();
            merged.RequiredValue = true;

            ElementReferenceProperty entityObject = new ElementReferenceProperty("EntityObject");
            entityObject.DisplayName = ResourceStrings.DestroyEntityObjectDisplayName;
            entityObject.Description = ResourceStrings.DestroyEntityObjectDescription;
            entityObject.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            entityObject.DefaultString = string.Empty;
            entityObject.RequiredValue = false;
            ((PropertyDefinition)entityObject).SwitchProperty = merged;
            entityObject.SetSwitchValue(2);

            // RecordEntityStatistics uses the BooleanType enum and defaults to True; Execute
            // treats any value above zero as true.
            EnumProperty recordEntityStatistics = new EnumProperty("RecordEntityStatistics", typeof(BooleanType));
            recordEntityStatistics.DisplayName = ResourceStrings.DestroyRecordEntityStatisticsDisplayName;
            recordEntityStatistics.Description = ResourceStrings.DestroyRecordEntityStatisticsDescription;
            recordEntityStatistics.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            recordEntityStatistics.DefaultString = "True";

            GetRootPropertyGroup().Add(merged);
            GetRootPropertyGroup().Add(entityObject);
            GetRootPropertyGroup().Add(recordEntityStatistics);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            // Each call returns a new DestroyStep sharing this definition's context.
            return new DestroyStep(name, this.Context);
        }
    }

    class DestroyStep : Definitions.SeededDefinitionBase<DestroyStepDefinition>
    {
        public DestroyStep(string name, ServiceContainer context)
            : base(name, context)
        {
        }

        private EnumGridProperty pDestroyType;
        private LogExpressions.ElementPropertyInstance pEntityObject;
        private EnumGridProperty pRecordEntityStatistics;

        /// <summary>
        /// Fields are looked up by exact name and cast with as, so a missing or mistyped instance
        /// leaves the field null; base binding runs last.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            this.SetDestroyType(propertyGroup.Find((PropertyInstance y) => y.Name == "DestroyType", FactoryFlag.Flag0) as EnumGridProperty);
            this.SetEntityObject(propertyGroup.Find((PropertyInstance y) => y.Name == "EntityObject", FactoryFlag.Flag0) as ElementPropertyInstance);
            this.SetRecordEntityStatistics(propertyGroup.Find((PropertyInstance y) => y.Name == "RecordEntityStatistics", FactoryFlag.Flag0) as EnumGridProperty);
            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetDestroyType()
        {
            return pDestroyType;
        }

        private void SetDestroyType(EnumGridProperty value)
        {
            pDestroyType = value;
        }

        public LogExpressions.ElementPropertyInstance GetEntityObject()
        {
            return pEntityObject;
        }

        private void SetEntityObject(LogExpressions.ElementPropertyInstance value)
        {
            pEntityObject = value;
        }

        public EnumGridProperty GetRecordEntityStatistics()
        {
            return pRecordEntityStatistics;
        }

        private void SetRecordEntityStatistics(EnumGridProperty value)
        {
            pRecordEntityStatistics = value;
        }

        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            // The target is resolved from DestroyType and EntityObject together, with both
            // trailing flags passed as false.
            PopulationAgent entity = ElementResolver.ResolveElementFromPropertyValue<PopulationAgent>(token, this.GetDestroyType(), this.GetEntityObject(), false, false);
            // When nothing resolves, no object is destroyed and the token still leaves by
            // PrimaryExit below.
            if (entity != null)
            {
                // An object that cannot be destroyed sends the token out AlternateExit and
                // returns, so PrimaryExit is not taken as well.
                if (!entity.IsDestroyable)
                {
                    if (token.TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.TraceDestroyStepFailedToDestroyObject(), entity.HierarchicalName);
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }

                    AlternateExit.Execute(token, false);
                    return;
                }
                else
                {
                    // Evaluated only for objects that will be destroyed: a value above zero
                    // records statistics, while zero or below does not.
                    bool recordEntityStatistics = (double)this.GetRecordEntityStatistics().Evaluate(token, token.ParentRunSpace) > 0;
                    if (token.TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.TraceDestroyStepDestroyingObject(), entity.HierarchicalName);
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }

                    // Destroy the object
                    entity.GetDisplayPath().DestroyObject(entity, token, recordEntityStatistics);
                }
            }

            // Reached both after a successful destroy and when no object resolved.
            PrimaryExit.Execute(token, false);
        }
    }
}
