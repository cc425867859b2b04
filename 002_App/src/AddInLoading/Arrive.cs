/*
 * Defines the Arrive step, which marks a traveling entity's pending visit requests for its current
 * node as completed. The instance resolves the entity and gathers the matching requests from its
 * visit request queue. It then notifies each one after enumeration has ended. Load hooks adjust
 * the entity type default for old files and map an older property name. The token always leaves
 * through the primary exit.
 */
using System;
using System.Collections.Generic;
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
using ComponentExtensions;
using Nodes;
using App.Experiments;
using Routing;
using PropertyGrid;

namespace AddInLoading
{
    #region Definition

    [StepCategory("Entity")]
    internal class ArriveStep : Definitions.SingletonStepDefinition<ArriveStep>
    {
        public ArriveStep(ServiceContainer services) : base("Arrive", services, default(ValueTuple<string, string, string>?))
        {
            SetDescription(ResourceStrings.StepDescriptionArrive());

            // The entity type defaults to Entity and also acts as the switch property for the
            // object reference below.
            var entityTypeProp = new EnumProperty("EntityType", typeof(ArriveObjectType))
            {
                DisplayName = ResourceStrings.ArriveEntityTypeDisplayName(),
                Description = ResourceStrings.ArriveEntityTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = ArriveObjectType.Entity.ToString(),
            };

            var entityObjectProp = new ElementReferenceProperty("EntityObject")
            {
                DisplayName = ResourceStrings.ArriveEntityObjectDisplayName(),
                Description = ResourceStrings.ArriveEntityObjectDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = string.Empty,
                RequiredValue = false,
            };
            ((PropertyDefinition)entityObjectProp).SwitchProperty = (NumericProperty)entityTypeProp;
            // The object reference uses switch value 2 of the entity type.
            entityObjectProp.SetSwitchValue(2d);

            GetRootPropertyGroup().Add(entityTypeProp);
            GetRootPropertyGroup().Add(entityObjectProp);
        }

		public override ObjectInstance CreateInstance(string name)
        {
            return new ArriveInstance(name, Context);
        }
    }
    #endregion
    #region Step
    internal class ArriveInstance : Definitions.SeededDefinitionBase<ArriveStep>
    {
        private EnumGridProperty entityTypeProp;
        private ElementPropertyInstance entityObjectProp;

        public ArriveInstance(string name, ServiceContainer services) : base(name, services)
        {
        }

        protected override void BindToPropertyInstances()
        {
            entityTypeProp = (object)propertyGroup.Find(pd => pd.Name == "EntityType", FactoryFlag.Flag0) as EnumGridProperty;
            entityObjectProp = (object)propertyGroup.Find(pd => pd.Name == "EntityObject", FactoryFlag.Flag0) as ElementPropertyInstance;
            
            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetEntityTypeProperty()
        {
            return entityTypeProp;
        }

        public ElementPropertyInstance GetEntityObjectProperty()
        {
            return entityObjectProp;
        }

		public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext readContext)
		{
			// Files whose version is below 39 start with ToEntity as the entity type instead of
			// the Entity default from the definition.
			if (readContext.GetFileVersion() < 39)
			{
				GetEntityTypeProperty().RawValue = ArriveObjectType.ToEntity.ToString();
			}

			base.LoadOldDefaultValuesForLoadFrom(readContext);
		}

        public override PropertyInstance GetPropertyForLoad(string propName, XmlReadContext readContext)
        {
            // In files below version 78, a property named ObjectType is matched case-insensitively
            // through IsSameIgnoreCaseAlt and loaded into EntityType. All other names go to the
            // base lookup.
            if (readContext.GetFileVersion() < 78 && StringExtensions.IsSameIgnoreCaseAlt(propName, "ObjectType"))
            {
                return GetEntityTypeProperty();
            }
            return base.GetPropertyForLoad(propName, readContext);
        }
        
        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            // The entity is resolved from the type and object properties. A null entity, or one
            // with no CurrentNode, skips straight to the primary exit.
            var entity = ElementResolver.ResolveElementFromPropertyValue<TravelingEntity>(token, GetEntityTypeProperty(), GetEntityObjectProperty(), false, false);
            if (entity?.CurrentNode != null)
            {
                // Copy the list because the state change call below will modify the list
                var completedRequests = new List<QueueEntry<IVisitRequest>>();
                // The enumerator is disposed by the using block before any notification runs, so
                // the queue is only changed once enumeration has finished.
                using (EntryQueue<IVisitRequest>.EntryEnumerator visitRequests = entity.GetVisitRequestQueue().GetItemQueue().CreateEnumerator())
                {
                    while (visitRequests.MoveNext())
                    {
                        QueueEntry<IVisitRequest> visitRequest = visitRequests.Current;
                        // A request matches only when its reason is Reason1 and its
                        // VisitExpression is the very same object as the current node. The object
                        // casts make this a reference comparison.
                        if (visitRequest.GetItem().VisitRequestReason == VisitReason.Reason1 && (object)visitRequest.GetItem().VisitExpression == (object)entity.CurrentNode)
                        {
                            completedRequests.Add(visitRequest);
                        }
                    }
                }
                // Notifies in queue order. If there are no matches, nothing is notified.
                foreach (var completedRequest in completedRequests)
                {
                    completedRequest.GetItem().NotifyVisitRequestCompleted();
                }
            }

			PrimaryExit.Execute(token, false);
        }
    }
    #endregion
}
