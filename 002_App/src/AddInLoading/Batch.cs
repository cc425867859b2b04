/*
 * Defines the Batch step, which hands a traveling entity to a queue block for batching, either as
 * a parent or as a member. The instance resolves the entity and the batch logic object, and if
 * either is missing the token exits at once. Parent entities go to the run context's batch matcher
 * pool. Member entities are checked for transition state and location, get the token attached, and
 * go to the member run pool. A load hook maps the older Category property name onto the queue
 * type.
 */
using System;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Resources2;
using Constraints;
using Localization;
using ModelElements;
using Properties2;
using LogExpressions;
using Storage;
using App.Inventory;
using Bindings;
using AllocationModel;
using Properties;
using Xml;
using ComponentExtensions;
using Nodes;
using Steps2;

namespace AddInLoading
{
    #region BatchStep

    /// <summary>
    /// The category attribute also names UnBatchStep alongside this step.
    /// </summary>
    [StepCategory("Regular", typeof(UnBatchStep))]
    internal class BatchStep : Definitions.SingletonStepDefinition<BatchStep>
    {
        public BatchStep(ServiceContainer services) : base("Batch", services, default(ValueTuple<string, string, string>?))
        {
            SetDescription(ResourceStrings.StepDescriptionBatch());

			var entityTypeProp = new EnumProperty("EntityType", typeof(BatchEntityType))
			{
				DisplayName = ResourceStrings.Batch_EntityType_DisplayName,
				Description = ResourceStrings.Batch_EntityType_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = BatchEntityType.Entity.ToString(),
            };
            
            var entityObjectProp = new ElementReferenceProperty("EntityObject")
            {
				DisplayName = ResourceStrings.Batch_EntityObject_DisplayName,
				Description = ResourceStrings.Batch_EntityObject_Description,
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = string.Empty,
				RequiredValue = false,
            };
            ((PropertyDefinition)entityObjectProp).SwitchProperty = (NumericProperty)entityTypeProp;
            // The entity object reference is switched by the entity type with switch value 2.
            entityObjectProp.SetSwitchValue(2d);

			var propBatchLogicName = new ElementReferenceProperty("BatchLogicName", typeof(QueueBlockElement))
			{
				DisplayName = ResourceStrings.Batch_BatchLogicName_DisplayName,
				Description = ResourceStrings.Batch_BatchLogicName_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = string.Empty,
				RequiredValue = false,
			};

			// The queue type defaults to Member. Execute only treats the Parent value specially,
			// and every other value takes the member path.
			var batchQueueTypeProp = new EnumProperty("BatchQueueType", typeof(BatchCategories))
			{
				DisplayName = ResourceStrings.Batch_BatchQueueType_DisplayName,
				Description = ResourceStrings.Batch_BatchQueueType_Description,
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = BatchCategories.Member.ToString()
			};

            GetRootPropertyGroup().Add(entityTypeProp);
            GetRootPropertyGroup().Add(entityObjectProp);
			GetRootPropertyGroup().Add(propBatchLogicName);
			GetRootPropertyGroup().Add(batchQueueTypeProp);
		}

        public override ObjectInstance CreateInstance(string name)
        {
            return new BatchInstance(name, Context);
        }
    }
    #endregion
    #region BatchInstance
    internal class BatchInstance : Definitions.SeededDefinitionBase<BatchStep>
    {
        private EnumGridProperty entityTypePropertyInstance;
        private ElementPropertyInstance entityObjectPropertyInstance;
		private ElementPropertyInstance batchLogicNamePropertyInstance;
		private EnumGridProperty batchQueueTypePropertyInstance;

		public BatchInstance(string name, ServiceContainer services) : base(name, services)
        {
        }

        protected override void BindToPropertyInstances()
        {
            entityTypePropertyInstance = (object)propertyGroup.Find(pd => pd.Name == "EntityType", FactoryFlag.Flag0) as EnumGridProperty;
            entityObjectPropertyInstance = (object)propertyGroup.Find(pd => pd.Name == "EntityObject", FactoryFlag.Flag0) as ElementPropertyInstance;
			batchLogicNamePropertyInstance = (object)propertyGroup.Find(pd => pd.Name == "BatchLogicName", FactoryFlag.Flag0) as ElementPropertyInstance;
			batchQueueTypePropertyInstance = (object)propertyGroup.Find(pd => pd.Name == "BatchQueueType", FactoryFlag.Flag0) as EnumGridProperty;

			base.BindToPropertyInstances();
        }

        public EnumGridProperty GetBatchEntityTypeProperty()
        {
            return entityTypePropertyInstance;
        }

        public ElementPropertyInstance GetBatchEntityObjectProperty()
        {
            return entityObjectPropertyInstance;
        }

        public ElementPropertyInstance GetBatchLogicNameProperty()
        {
            return batchLogicNamePropertyInstance;
        }

        public EnumGridProperty GetBatchQueueTypeProperty()
        {
            return batchQueueTypePropertyInstance;
        }

		public override PropertyInstance GetPropertyForLoad(string propName, XmlReadContext readContext)
		{
			// In files below version 172, a property named Category is loaded into BatchQueueType.
			// All other names use the base lookup.
			if (readContext.GetFileVersion() < 172 && StringExtensions.IsSameIgnoreCaseAlt(propName, "Category"))
			{
				return GetBatchQueueTypeProperty();
			}			
			return base.GetPropertyForLoad(propName, readContext);
		}

		public override void Execute(Definitions.TokenRunSpace2 token)
        {
			var entityToBatch = ElementResolver.ResolveElementFromPropertyValue<TravelingEntity>(token, GetBatchEntityTypeProperty(), GetBatchEntityObjectProperty(), false, false);
			var batchLogicObject = ElementResolver.ResolveSpecificElement<QueueBlockRunSpace>(token, GetBatchLogicNameProperty(), false, false);

			// If either the entity or the batch logic object does not resolve, the token leaves
			// through the primary exit and nothing is batched.
			if (entityToBatch == null || batchLogicObject == null)
			{
				PrimaryExit.Execute(token, false);
				return;
			}

			// A parent entity is passed to the batch matcher pool and the method returns. No exit
			// is executed here.
			if ((BatchCategories)(object)GetBatchQueueTypeProperty().GetEnumValue(token, token.ParentRunSpace) == BatchCategories.Parent)
			{
				((ElementRunSpace)token).GetRunContext().GetBatchMatcherPool().Acquire(token, entityToBatch, batchLogicObject);
				return;
			}

			// A transition state other than zero is reported as an error in context. This method
			// does not return after the report.
			if ((int)entityToBatch.GetTransitionState() != 0)
			{
				ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorBatchStepInvalidEntityCurrentLocationTransitionState(), entityToBatch.HierarchicalName, entityToBatch.GetTransitionState().ToString()));
			}
			else if (entityToBatch.CurrentLocationType == Dorvetec.EntityLocationType.BatchMembersQueue || entityToBatch.CurrentLocationType == Dorvetec.EntityLocationType.Link)
			{
				ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorBatchStepInvalidEntityCurrentLocationType(), entityToBatch.HierarchicalName, entityToBatch.CurrentLocationDescriptionString));
			}
			// The token is added to the entity before it is given to the member run pool. Like the
			// parent path, this path runs no exit here.
			entityToBatch.AddToken(token);
			((ElementRunSpace)token).GetRunContext().GetMemberRunPool().Acquire(token, entityToBatch, batchLogicObject);
        }
    }
    #endregion
}
