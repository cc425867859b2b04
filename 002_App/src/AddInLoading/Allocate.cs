/*
 * Defines the Allocate step, which resolves a resource from a type and an optional object
 * reference and tries to allocate capacity on it. When the CancelAllReservationsFirst property
 * evaluates positive, the instance first cancels every reservation the resource holds. A
 * successful allocation, or a resource that does not resolve, leaves through the OK exit. A failed
 * allocation leaves through the alternate exit declared by the Failed tuple in the constructor.
 * Older files get a different resource type default during load.
 */
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Resources2;
using Constraints;
using Localization;
using ModelElements;
using Properties2;
using LogExpressions;
using Storage;
using Bindings;
using AllocationModel;
using Properties;
using Xml;
using Routing;

namespace AddInLoading
{
    #region Definition
    
    [StepCategory("Regular")]
    internal class AllocateStep : Definitions.SingletonStepDefinition<AllocateStep>
    {
        /// <summary>
        /// The tuple passed to the base declares a second exit named Failed. The lines below rename
        /// the main exit connector to OK.
        /// </summary>
        public AllocateStep(ServiceContainer services) : base("Allocate", services, ("Failed", ResourceStrings.AllocateFailedExitDisplayName(), ResourceStrings.AllocateFailedExitDescription()))
        {
            SetDescription(ResourceStrings.StepDescriptionAllocate());
            GetExitConnector().Name = "OK";
            GetExitConnector().DisplayName = ResourceStrings.AllocateOkExitDisplayName();
            GetExitConnector().Description = ResourceStrings.AllocateOkExitDescription();

            var propResourceType = new EnumProperty("ResourceType", typeof(ResourceType));
            propResourceType.DisplayName = ResourceStrings.AllocateResourceTypeDisplayName();
            propResourceType.Description = ResourceStrings.AllocateResourceTypeDescription();
            propResourceType.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            // New steps default to Tool. Files older than version 38 get Worker instead, through
            // LoadOldDefaultValuesForLoadFrom.
            propResourceType.DefaultString = ResourceType.Tool.ToString();

            var propResourceObject = new ElementReferenceProperty("ResourceObject");
            propResourceObject.DisplayName = ResourceStrings.AllocateResourceObjectDisplayName();
            propResourceObject.Description = ResourceStrings.AllocateResourceObjectDescription();
            propResourceObject.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            propResourceObject.DefaultString = string.Empty;
            propResourceObject.RequiredValue = false;
            ((PropertyDefinition)propResourceObject).SwitchProperty = (NumericProperty)propResourceType;
            // The object reference is switched by the resource type with switch value 2. No switch
            // condition is set here, unlike the storage location step.
            propResourceObject.SetSwitchValue(2d);

			var cancelAllReservationsFirst = new EnumProperty("CancelAllReservationsFirst", typeof(BooleanType));
			cancelAllReservationsFirst.DisplayName = ResourceStrings.AllocateCancelAllReservationsFirstDisplayName();
			cancelAllReservationsFirst.Description = ResourceStrings.AllocateCancelAllReservationsFirstDescription();
			cancelAllReservationsFirst.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
			// The default is stored as the string "False" of BooleanType. At run time the value is
			// evaluated as a number and only a positive result cancels.
			cancelAllReservationsFirst.DefaultString = "False";

            GetRootPropertyGroup().Add(propResourceType);
            GetRootPropertyGroup().Add(propResourceObject);
			GetRootPropertyGroup().Add(cancelAllReservationsFirst); 
		}

		public override ObjectInstance CreateInstance(string name)
        {
            return new AllocateInstance(name, Context);
        }
    }

    #endregion
    #region Instance
    internal class AllocateInstance : Definitions.SeededDefinitionBase<AllocateStep>
    {
        private EnumGridProperty resourceTypeProperty;
        private ElementPropertyInstance resourceObjectProperty;
        private EnumGridProperty cancelAllReservationsFirstProperty;

        public AllocateInstance(string name, ServiceContainer services) : base(name, services)
        {
        }

        protected override void BindToPropertyInstances()
        {
            // Each lookup uses an 'as' cast. A name that is missing or bound to another type
            // leaves the field null, and Execute would then fail when it uses it.
            resourceTypeProperty = (object)propertyGroup.Find(pd => pd.Name == "ResourceType", FactoryFlag.Flag0) as EnumGridProperty;
            resourceObjectProperty = (object)propertyGroup.Find(pd => pd.Name == "ResourceObject", FactoryFlag.Flag0) as ElementPropertyInstance;
            cancelAllReservationsFirstProperty = (object)propertyGroup.Find(pd => pd.Name == "CancelAllReservationsFirst", FactoryFlag.Flag0) as EnumGridProperty;
            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetResourceTypeProperty()
        {
            return resourceTypeProperty;
        }

        public ElementPropertyInstance GetResourceObjectProperty()
        {
            return resourceObjectProperty;
        }

        public EnumGridProperty GetCancelAllFirstProperty()
        {
            return cancelAllReservationsFirstProperty;
        }

		public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext readContext)
		{
			// For files whose version is below 38, the resource type raw value is set to Worker
			// before the base handling runs. Newer files keep the Tool default.
			if (readContext.GetFileVersion() < 38)
			{
				GetResourceTypeProperty().RawValue = ResourceType.Worker.ToString();
			}

			base.LoadOldDefaultValuesForLoadFrom(readContext);
		}

        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            // The resource is resolved from the type and object properties together. A null result
            // means the token leaves through the OK exit and nothing is allocated.
            var resource = ElementResolver.ResolveObjectFromPropertyValue<ObjectRunSpace>(token, GetResourceTypeProperty(), GetResourceObjectProperty(), false);

            if (resource == null)
            {
                PrimaryExit.Execute(token, false);
                return;
            }

			if (token.TraceFlag)
			{
				var traceInfo = string.Format(ResourceStrings.TraceAllocateStepAttemptingResourceCapacityAllocation(), resource.HierarchicalName);
				token.traceMethod(token, ScopeKind.Scope0, traceInfo);
			}

			// cancel all reservations first
			if (resource.ResourceState().Reservations().Count > 0 && (double)GetCancelAllFirstProperty().Evaluate(token, token.ParentRunSpace) > 0d)
			{
                // Always cancels the first remaining reservation, so the loop ends only when each
                // CancelReservation call removes that record from the list.
                while (resource.ResourceState().Reservations().Count > 0)
                {
                    TimedHold reservationRecord = resource.ResourceState().Reservations()[0];
					resource.ResourceState().CancelReservation(reservationRecord, true, false, false);
				}
			}

			// allocatedCapacity is only used for the trace message when the allocation succeeds.
			if (resource.ResourceState().TryAllocateCapacity(token, out double allocatedCapacity)) 
			{
				if (token.TraceFlag)
				{
					var traceInfo = string.Format(ResourceStrings.TraceAllocateStepAllocatedResourceCapacity(), allocatedCapacity.ToString(), resource.HierarchicalName);
					token.traceMethod(token, ScopeKind.Scope0, traceInfo);
				}

				PrimaryExit.Execute(token, false);
            } 
			else 
			{
				if (token.TraceFlag)
				{
					var traceInfo = string.Format(ResourceStrings.TraceAllocateStepFailedToAllocateResourceCapacity(), resource.HierarchicalName);
					token.traceMethod(token, ScopeKind.Scope0, traceInfo);
				}

				// A failed allocation leaves through AlternateExit rather than the OK exit.
				AlternateExit.Execute(token, false);
            }
        }
    }
    #endregion
}
