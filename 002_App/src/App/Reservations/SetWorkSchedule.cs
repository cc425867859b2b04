/*
 * Defines the SetWorkSchedule step and runs it, assigning a named work schedule to a resource.
 * SetWorkScheduleStep declares three properties: the resource type, the resource object switched
 * by that type, and the new schedule name. SetWorkScheduleStepInstance binds them by name, and
 * Execute resolves the resource, checks its capacity type, looks up the schedule and stores it in
 * the resource's state. When no resource is resolved, nothing changes and the token leaves through
 * the primary exit.
 */
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Localization;
using Constraints;
using Definitions;
using Storage;
using Properties;
using LogExpressions;
using Bindings;
using Tables;
using Calendars;
using AllocationModel;

namespace App.Reservations
{
    /// <summary>
    /// StepDefinition implementation: SetWorkScheduleStep.
    /// </summary>
    [StepCategory("Regular")]
    class SetWorkScheduleStep : SingletonStepDefinition<SetWorkScheduleStep>
	{
        /// <summary>
        /// The step is registered under the name "SetWorkSchedule" with no additional exits.
        /// </summary>
        public SetWorkScheduleStep(ServiceContainer container) 
			: base("SetWorkSchedule", container, null)
		{
            SetDescription(ResourceStrings.StepDescriptionSetWorkSchedule());

            EnumProperty resourceType = new EnumProperty("ResourceType", typeof(ResourceType))
            {
                DisplayName = ResourceStrings.SetWorkScheduleResourceTypeDisplayName(),
                Description = ResourceStrings.SetWorkScheduleResourceTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = ResourceType.Resource.ToString()
            };

            // The resource object is tied to ResourceType as its switch property.
            ElementReferenceProperty resourceObject =
                new ElementReferenceProperty("ResourceObject")
                {
                    DisplayName = ResourceStrings.SetWorkScheduleResourceObjectDisplayName(),
                    Description = ResourceStrings.SetWorkScheduleResourceObjectDescription(),
                    CategoryName = ResourceStrings.CategoryName_BasicLogic,
                    DefaultString = string.Empty,
                    RequiredValue = false,
                    SwitchProperty = resourceType
                };
            resourceObject.SetSwitchValue(2d);

            // Schedule to assign; an empty value is allowed, and Execute then passes no schedule
            // on.
            SchedulePropertyDefinition newWorkScheduleName = new SchedulePropertyDefinition("NewWorkScheduleName")
            {
                DisplayName = ResourceStrings.SetWorkScheduleNewWorkScheduleNameDisplayName(),
                Description = ResourceStrings.SetWorkScheduleNewWorkScheduleNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                NullString = string.Empty,
                DefaultString = string.Empty,
                RequiredValue = false
            };

            // The bound fields are found by these names, so the names here must match
            // BindToPropertyInstances.
            GetRootPropertyGroup().Add(resourceType);
            GetRootPropertyGroup().Add(resourceObject);
            GetRootPropertyGroup().Add(newWorkScheduleName);
        }

		/// <summary>
		/// IDefinition method implementation.  Creates an instance of the corresponding Step class.
		/// </summary>
		public override ObjectInstance CreateInstance(string name)
		{
            return new SetWorkScheduleStepInstance(name, Context);
		}
	}

	/// <summary>
	/// StepInstance implementation: SetWorkScheduleStepInstance.
	/// </summary>
    class SetWorkScheduleStepInstance : SeededDefinitionBase<SetWorkScheduleStep>
	{
		#region Bound Properties
		private EnumGridProperty Prop_ResourceType;
		private ElementPropertyInstance Prop_ResourceObject;
		private TableElement Prop_NewWorkScheduleName;
		#endregion

		public SetWorkScheduleStepInstance(string name, ServiceContainer container)
			: base(name, container)
		{
		}

		/// <summary>
		/// Represents the bind to property instances for the SetWorkSchedule step.
		/// </summary>
		protected override void BindToPropertyInstances()
		{
			// Casts yield null for a property of another type.
			Prop_ResourceType = propertyGroup.Find(p => p.Name == "ResourceType", FactoryFlag.Flag0) as EnumGridProperty;
			Prop_ResourceObject = propertyGroup.Find(p => p.Name == "ResourceObject", FactoryFlag.Flag0) as ElementPropertyInstance;
			Prop_NewWorkScheduleName = propertyGroup.Find(p => p.Name == "NewWorkScheduleName", FactoryFlag.Flag0) as TableElement;
			base.BindToPropertyInstances();
		}

		public EnumGridProperty ResourceType { get { return Prop_ResourceType; } }

		public ElementPropertyInstance ResourceObject { get { return Prop_ResourceObject; } }

		public TableElement NewWorkScheduleName { get { return Prop_NewWorkScheduleName; } }

		/// <summary>
		/// Represents the Execute operation for the SetWorkSchedule step.
		/// </summary>
		public override void Execute(TokenRunSpace2 token)
		{
            // Evaluate the resource object.
            ObjectRunSpace rc = ElementResolver.ResolveObjectFromPropertyValue<ObjectRunSpace>(token, Prop_ResourceType, Prop_ResourceObject, false);
            // A null resource skips the assignment without any error.
            if (rc != null)
            {
                // A resource whose capacity is not driven by a work schedule is reported as an
                // error before the assignment is tried.
                if (rc.ResourceState().CapacityType() != CapacityType.WorkSchedule)
                {
                    ErrorReporter.ReportErrorInContext(token,
                        string.Format(ResourceStrings.ErrorSetWorkScheduleStepInvalidResourceCapacityType(),
                            rc.HierarchicalName));
                }

                // Evaluated for each token, so the schedule name can depend on the current run.
                CalendarDefinition obj = Prop_NewWorkScheduleName.FindEntry(token, token.ParentRunSpace);

                if (token.TraceFlag)
                {
                    string msg = string.Format(ResourceStrings.SetWorkScheduleStepAssigningWorkSchedule(),
                        ((obj != null) ? obj.GetName() : null) ?? "<nothing>", rc.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, msg);
                }

                // Receives null when no schedule entry was found.
                rc.ResourceState().SetAllocationRuleResult(obj);
            }
			// Reached on both paths, so the token always moves on.
			PrimaryExit.Execute(token, false);
		}
	}
}
