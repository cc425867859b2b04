/*
 * Defines a step that gathers resource requests on behalf of an owning object and starts a visit
 * request for each chosen resource. The definition builds OwnerType, OwnerObject and a repeating
 * ResourceMoveRequests group, and that group's column order fixes the indices 0 to 8 used by
 * Execute and GetPropertyForLoad. Execute resolves the owning object, rents a SeizeRequest from
 * the run context's pool, and adds one request per row. CheckMoveCreationForContextGoalOrFail then
 * either lets the token take the primary exit or starts visit requests in a VisitRequestGroup
 * without exiting. GetStaticExitRoutingFor covers routing when there are no rows, and
 * GetPropertyForLoad maps names used by older files.
 */
using System;
using System.Collections.Generic;
using AllocationModel;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using Definitions;
using Descriptors;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Properties2;
using PropertyGrid;
using Routing;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Storage;
using Tables;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Steps
{
	/// <summary>
	/// Builds the Move step's schema. No extra exit is added, since the base receives a null exit
	/// tuple.
	/// </summary>
	[StepCategory("Common Steps", typeof(ReleaseStep))]
	internal class MoveStepDefinition : SingletonStepDefinition<MoveStepDefinition>
	{
		public MoveStepDefinition(ServiceContainer services)
			: base("Move", services, default((string, string, string)?))
		{
			this.SetDescription(ResourceStrings.StepDescriptionMove());

			// OwnerType defaults to AssociatedObject. OwnerObject below is switched by it and
			// applies when OwnerType holds the value 2.
			EnumProperty ownerType = new EnumProperty("OwnerType", typeof(OwnerType))
			{
				DisplayName = ResourceStrings.MoveOwnerTypeDisplayName(),
				Description = ResourceStrings.MoveOwnerTypeDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = OwnerType.AssociatedObject.ToString()
			};
			ElementReferenceProperty ownerObject = new ElementReferenceProperty("OwnerObject")
			{
				DisplayName = ResourceStrings.MoveOwnerObjectDisplayName(),
				Description = ResourceStrings.MoveOwnerObjectDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			((PropertyDefinition)ownerObject).SwitchProperty = (NumericProperty)ownerType;
			ownerObject.SetSwitchValue(2d);

			// Row columns are indexed by the order of the Definitions.Add calls further down, not
			// by group. The two groups supply the categories the columns are filed under and
			// whether each starts expanded.
			RepeatingPropertyDefinition resourceMoveRequests = new RepeatingPropertyDefinition("ResourceMoveRequests", this)
			{
				DisplayName = ResourceStrings.MoveResourceMoveRequestsDisplayName(),
				Description = ResourceStrings.MoveResourceMoveRequestsDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				RequiredValue = false
			};
			PropertyGroup basicGroup = new PropertyGroup
			{
				Name = ResourceStrings.CategoryName_ResourceInformation,
				Description = ResourceStrings.CategoryName_ResourceInformation,
				InitiallyExpanded = true
			};
			PropertyGroup advancedGroup = new PropertyGroup
			{
				Name = ResourceStrings.CategoryName_AdvancedOptions,
				Description = ResourceStrings.CategoryName_AdvancedOptions,
				InitiallyExpanded = false
			};
			resourceMoveRequests.Definitions.AddGroup(basicGroup);
			resourceMoveRequests.Definitions.AddGroup(advancedGroup);

			// ResourceType drives the other columns. ResourceName applies at value 0 and
			// ResourceListName at value 1. NumberOfResources, MoveRequestOrder and
			// SelectionCondition apply at any value other than 2.
			EnumProperty resourceType = new EnumProperty("ResourceType", typeof(ObjectSeizeType))
			{
				DisplayName = ResourceStrings.MoveResourceTypeDisplayName(),
				Description = ResourceStrings.MoveResourceTypeDescription(),
				CategoryName = basicGroup.Name,
				DefaultString = default(ObjectSeizeType).ToString()
			};
			ObjectReferenceProperty resourceName = new ObjectReferenceProperty("ResourceName")
			{
				DisplayName = ResourceStrings.MoveResourceNameDisplayName(),
				Description = ResourceStrings.MoveResourceNameDescription(),
				CategoryName = basicGroup.Name,
				DefaultString = string.Empty
			};
			((PropertyDefinition)resourceName).SwitchProperty = (NumericProperty)resourceType;
			resourceName.SetSwitchValue(0d);
			resourceName.RequiredValue = false;
			resourceName.FilterToResources = true;

			ListProperty resourceListName = new ListProperty("ResourceListName", Dorvetec.ListType.Object)
			{
				DisplayName = ResourceStrings.MoveResourceListNameDisplayName(),
				Description = ResourceStrings.MoveResourceListNameDescription(),
				CategoryName = basicGroup.Name,
				DefaultString = string.Empty
			};
			((PropertyDefinition)resourceListName).SwitchProperty = (NumericProperty)resourceType;
			resourceListName.SetSwitchValue(1d);
			resourceListName.RequiredValue = false;

			// DestinationNode is always shown because it has no switch. It becomes column 3, which
			// Execute passes on as the node handle.
			NodePropertyDefinition destinationNode = new NodePropertyDefinition("DestinationNode")
			{
				DisplayName = ResourceStrings.MoveDestinationNodeDisplayName(),
				Description = ResourceStrings.MoveDestinationNodeDescription(),
				CategoryName = basicGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};

			ExpressionProperty numberOfResources = new ExpressionProperty("NumberOfResources")
			{
				DisplayName = ResourceStrings.MoveNumberOfResourcesDisplayName(),
				Description = ResourceStrings.MoveNumberOfResourcesDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = "1"
			};
			((PropertyDefinition)numberOfResources).SwitchProperty = (NumericProperty)resourceType;
			((PropertyDefinition)numberOfResources).SetSwitchValue(2d);
			numberOfResources.SwitchNumericCondition = SwitchNumericConditions.NotEqual;

			ExpressionProperty movePriority = new ExpressionProperty("MovePriority")
			{
				DisplayName = ResourceStrings.MoveMovePriorityDisplayName(),
				Description = ResourceStrings.MoveMovePriorityDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};

			EnumProperty moveRequestOrder = new EnumProperty("MoveRequestOrder", typeof(ObjectReleaseOrder))
			{
				DisplayName = ResourceStrings.MoveMoveRequestOrderDisplayName(),
				Description = ResourceStrings.MoveMoveRequestOrderDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = ObjectReleaseOrder.MostRecentlyUsed.ToString()
			};
			((PropertyDefinition)moveRequestOrder).SwitchProperty = (NumericProperty)resourceType;
			((PropertyDefinition)moveRequestOrder).SetSwitchValue(2d);
			moveRequestOrder.SwitchNumericCondition = SwitchNumericConditions.NotEqual;

			ExpressionProperty selectionCondition = new ExpressionProperty("SelectionCondition")
			{
				DisplayName = ResourceStrings.MoveSelectionConditionDisplayName(),
				Description = ResourceStrings.MoveSelectionConditionDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				SupportForeignStates = true,
				RequiredValue = false
			};
			// The selection condition is evaluated against each candidate resource. It can refer
			// to that resource's states; an infinite value is not allowed.
			selectionCondition.SetInfinityAllowed(false);
			((PropertyDefinition)selectionCondition).SwitchProperty = (NumericProperty)resourceType;
			((PropertyDefinition)selectionCondition).SetSwitchValue(2d);
			selectionCondition.SwitchNumericCondition = SwitchNumericConditions.NotEqual;

			// SkipMoveCondition has no switch either and becomes column 8 of each row.
			ExpressionProperty skipMoveCondition = new ExpressionProperty("SkipMoveCondition")
			{
				DisplayName = ResourceStrings.MoveSkipMoveConditionDisplayName(),
				Description = ResourceStrings.MoveSkipMoveConditionDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};

			// Column indices used at run time are: 0 ResourceType, 1 ResourceName, 2
			// ResourceListName, 3 DestinationNode, 4 NumberOfResources, 5 MovePriority, 6
			// MoveRequestOrder, 7 SelectionCondition, 8 SkipMoveCondition. Reordering these calls
			// breaks Execute and the old-name mappings in GetPropertyForLoad.
			resourceMoveRequests.Definitions.Add((PropertyDefinition)resourceType);
			resourceMoveRequests.Definitions.Add((PropertyDefinition)resourceName);
			resourceMoveRequests.Definitions.Add((PropertyDefinition)resourceListName);
			resourceMoveRequests.Definitions.Add((PropertyDefinition)destinationNode);
			resourceMoveRequests.Definitions.Add((PropertyDefinition)numberOfResources);
			resourceMoveRequests.Definitions.Add((PropertyDefinition)movePriority);
			resourceMoveRequests.Definitions.Add((PropertyDefinition)moveRequestOrder);
			resourceMoveRequests.Definitions.Add((PropertyDefinition)selectionCondition);
			resourceMoveRequests.Definitions.Add((PropertyDefinition)skipMoveCondition);

			GetRootPropertyGroup().Add((PropertyDefinition)ownerType);
			GetRootPropertyGroup().Add((PropertyDefinition)ownerObject);
			GetRootPropertyGroup().Add((PropertyDefinition)resourceMoveRequests);
		}

		public override ObjectInstance CreateInstance(string instanceName)
		{
			return new MoveStepInstance(instanceName, Context);
		}
	}

	/// <summary>
	/// Runtime side of the Move step. BindToPropertyInstances sets the three fields once through
	/// private setters. A field is null when its lookup fails or the property found has another
	/// type.
	/// </summary>
	internal class MoveStepInstance : SeededDefinitionBase<MoveStepDefinition>
	{
		private EnumGridProperty ownerType;
		private ElementPropertyInstance ownerObject;
		private RepeatGroup resourceMoveRequests;

		public MoveStepInstance(string instanceName, ServiceContainer services)
			: base(instanceName, services)
		{
		}

		protected override void BindToPropertyInstances()
		{
			this.SetOwnerType((object)propertyGroup.Find(p => p.Name == "OwnerType", FactoryFlag.Flag0) as EnumGridProperty);
			this.SetOwnerObject((object)propertyGroup.Find(p => p.Name == "OwnerObject", FactoryFlag.Flag0) as ElementPropertyInstance);
			this.SetResourceMoveRequests((object)propertyGroup.Find(p => p.Name == "ResourceMoveRequests", FactoryFlag.Flag0) as RepeatGroup);

			// Always call this base method after the property bindings.
			base.BindToPropertyInstances();
		}

		public EnumGridProperty GetOwnerType()
		{
			return ownerType;
		}

		private void SetOwnerType(EnumGridProperty value)
		{
			ownerType = value;
		}

		public ElementPropertyInstance GetOwnerObject()
		{
			return ownerObject;
		}

		private void SetOwnerObject(ElementPropertyInstance value)
		{
			ownerObject = value;
		}

		public RepeatGroup GetResourceMoveRequests()
		{
			return resourceMoveRequests;
		}

		private void SetResourceMoveRequests(RepeatGroup value)
		{
			resourceMoveRequests = value;
		}

		public override void Execute(TokenRunSpace2 context)
		{
			// When no owning object resolves, the token leaves at once and no seize request is
			// rented.
			ObjectRunSpace movingObject = ElementResolver.ResolveElementFromPropertyValue<ObjectRunSpace>( ( ExecutionContext )context, this.GetOwnerType(), ( PropertyInstance )this.GetOwnerObject(), false, false );
			if( movingObject == null )
			{
				PrimaryExit.Execute( context, false );
				return;
			}

			// One pooled SeizeRequest is rented with a null type and null expressions. Each row
			// then adds its own request to it.
			SeizeRequest requestMoveBuilder = ( ( ElementRunSpace )context ).GetRunContext().GetSeizeRequestPool().Rent( context, movingObject, ( EnumGridProperty )null, ( NumericExpression )null, ( NumericExpression )null, false );
			// maxCnt is evaluated once, so the number of rows is fixed for this execution.
			for( int tokenIdx = 0, maxCnt = this.GetResourceMoveRequests().GetRowCount( ( ExecutionContext )context, context.ParentRunSpace, ( ElementRunSpace )null ); tokenIdx < maxCnt; ++tokenIdx )
			{
				using( ResolutionScope row = this.GetResourceMoveRequests().CreateRowScope( tokenIdx, ( ExecutionContext )context, context.ParentRunSpace, ( ElementRunSpace )null, StatisticsOption.Option0 ) )
				{
					// Handles 0 to 8 follow the column order set in the definition. Each handle is
					// created inside the row scope and used only before that scope is disposed.
					ElementHandle<EnumGridProperty> requestObjectType = row.CreateHandle<EnumGridProperty>( 0 );
					ElementHandle<CollectionArgument> requestObjectName = row.CreateHandle<CollectionArgument>( 1 );
					ElementHandle<CollectionReference> requestObjectList = row.CreateHandle<CollectionReference>( 2 );
					ElementHandle<ItemSelectionValue> requestNodeName = row.CreateHandle<ItemSelectionValue>( 3 );
					ElementHandle<NumericExpression> requestNumObjects = row.CreateHandle<NumericExpression>( 4 );
					ElementHandle<NumericExpression> movePriority = row.CreateHandle<NumericExpression>( 5 );
					ElementHandle<EnumGridProperty> moveRequestOrder = row.CreateHandle<EnumGridProperty>( 6 );
					ElementHandle<NumericExpression> requestSelectionCondition = row.CreateHandle<NumericExpression>( 7 );
					ElementHandle<NumericExpression> skipMoveCondition = row.CreateHandle<NumericExpression>( 8 );

					// Slots this step has no column for receive empty handles. The row index
					// tokenIdx is passed with each request, so requests stay tied to their row.
					requestMoveBuilder.TrySeizeWithProperties( null, requestObjectType, requestObjectName, requestObjectList, ElementHandle<EnumGridProperty>.Empty, requestNumObjects,
						ElementHandle<NumericExpression>.Empty, ElementHandle<EnumGridProperty>.Empty, ElementHandle<NumericExpression>.Empty, requestSelectionCondition,
						ElementHandle<NumericExpression>.Empty, moveRequestOrder, ElementHandle<NumericExpression>.Empty, ElementHandle<NumericExpression>.Empty,
						ElementHandle<ElementPropertyInstance>.Empty, ElementHandle<ElementPropertyInstance>.Empty, ElementHandle<EnumGridProperty>.Empty, requestNodeName, movePriority,
						ElementHandle<EnumGridProperty>.Empty, ElementHandle<EnumGridProperty>.Empty, ElementHandle<NumericExpression>.Empty, ElementHandle<ElementPropertyInstance>.Empty,
						skipMoveCondition, tokenIdx, true );
				}
			}
			// Only a true result sends the token to the primary exit. On false, this method does
			// not move the token on.
			if( CheckMoveCreationForContextGoalOrFail( context, movingObject, requestMoveBuilder ) )
			{
				PrimaryExit.Execute( context, false );
			}
		}

		/// <summary>
		/// Returns true when there is nothing to start, so the caller sends the token to the exit.
		/// Returns false after starting visit requests for the active requests. A builder with zero
		/// active requests is disposed here. A builder that has requests is handed to the visit
		/// request group's Acquire and is not disposed in this method.
		/// </summary>
		private bool CheckMoveCreationForContextGoalOrFail( TokenRunSpace2 context, ObjectRunSpace movingObject, SeizeRequest requestMoveBuilder )
		{
			if( requestMoveBuilder == null )
				return true;

			if( requestMoveBuilder.GetActiveCount() == 0 )
			{
				requestMoveBuilder.Dispose();
				return true;
			}

			VisitRequestGroup goal = ( ( ElementRunSpace )movingObject ).GetRunContext().GetVisitRequestGroupPool().Acquire( requestMoveBuilder );
			for( int index = 0; index < requestMoveBuilder.GetActiveCount(); index++ )
			{
				ResourceRequirement plan = requestMoveBuilder.RequestView[ index ];
				// The argument passed tells GetAvailableEntities whether this request's seize type
				// differs from 2.
				List<ObjectRunSpace> requestableObjects = plan.GetAvailableEntities( plan.ObjectSeizeType != ( ObjectSeizeType )2 );
				// With quantity kind 0, having fewer candidates than requested is reported as an
				// error, and the code then goes on with the candidates that exist. For example,
				// requesting 3 with 2 available reports the shortfall and still starts 2 visits.
				if( ( int )plan.QuantityKind == 0 && requestableObjects.Count < plan.ComputeNumberOfResources() )
				{
					ErrorReporter.ReportErrorInContext( ( ExecutionContext )context,
						string.Format( ResourceStrings.ErrorMoveStepInsufficientSeizedResourcesException(),
							movingObject.HierarchicalName, plan.ObjectSeizeType.ToString(), plan.HierarchicalName, plan.ComputeNumberOfResources().ToString(), requestableObjects.Count.ToString() ) );
				}
				if( context.TraceFlag )
				{
					// The traced count is the number of visits actually started: the smaller of
					// available and requested.
					context.traceMethod( context, ScopeKind.Scope0,
						string.Format( ResourceStrings.MoveStepRequestingMovementOfResources(),
							movingObject.HierarchicalName, Math.Min( requestableObjects.Count, plan.ComputeNumberOfResources() ).ToString(), plan.ObjectSeizeType.ToString(), plan.HierarchicalName ) );
				}
				// Takes min(available, requested) resources. With the default release order they
				// come from the front of the list, otherwise from the back. For example, 5
				// available and 2 requested picks indices 0 and 1 by default, or 4 and 3
				// otherwise.
				for( int objectIdx = 0; objectIdx < requestableObjects.Count && objectIdx < plan.ComputeNumberOfResources(); objectIdx++ )
				{
					ObjectRunSpace resource = requestableObjects[ plan.ReleaseOrder == default( ObjectReleaseOrder ) ? objectIdx : requestableObjects.Count - 1 - objectIdx ];
					ColumnValue columnValue;
					plan.TryGetResourceSpecifier( resource, out columnValue );
					goal.StartVisitRequest( resource, columnValue, plan );
				}
			}
			// Close is called once, after visits for every active request have been started.
			goal.Close();
			return false;
		}

		/// <summary>
		/// Rows are counted for the entity with no execution context, and zero rows gives Primary2.
		/// A DorvetecRuntimeException thrown while counting is swallowed, and the base routing is
		/// used instead.
		/// </summary>
		protected internal override ModelStep.StaticExitRouting GetStaticExitRoutingFor(ObjectRunSpace entity)
		{
			try
			{
				if (this.GetResourceMoveRequests().GetRowCount((ExecutionContext)null, entity, (ElementRunSpace)null) == 0)
				{
					return ModelStep.StaticExitRouting.Primary2;
				}
			}
			catch (GalteZa.DorvetecRuntimeException)
			{
			}
			return base.GetStaticExitRoutingFor(entity);
		}

		public override PropertyInstance GetPropertyForLoad(string propertyName, XmlReadContext context)
		{
			// Older files used Owner for OwnerType before version 42, and MoveRequests for the
			// repeating group before version 46.
			if (context.GetFileVersion() < 42 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "Owner"))
				return this.GetOwnerType();
			if (context.GetFileVersion() < 46 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "MoveRequests"))
				return this.GetResourceMoveRequests();
			// Before version 163, MoveRequestCondition loads into column 7 of the last row present
			// at that point, which is its SelectionCondition.
			if (context.GetFileVersion() < 163 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "MoveRequestCondition"))
			{
				int lastRepeatItemIdx = this.GetResourceMoveRequests().Rows.Count - 1;
				return this.GetResourceMoveRequests().Rows[lastRepeatItemIdx][7];
			}
			// Before version 215 the request fields were stored under flat names. Each maps to a
			// column of the last row present: ObjectType to 0, ObjectName to 1, ObjectListName to
			// 2 and NumberOfObjects to 4. DestinationNode has no old name here.
			if (context.GetFileVersion() < 215)
			{
				if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "ObjectType"))
				{
					int lastRepeatItemIdx = this.GetResourceMoveRequests().Rows.Count - 1;
					return this.GetResourceMoveRequests().Rows[lastRepeatItemIdx][0];
				}
				else if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "ObjectName"))
				{
					int lastRepeatItemIdx = this.GetResourceMoveRequests().Rows.Count - 1;
					return this.GetResourceMoveRequests().Rows[lastRepeatItemIdx][1];
				}
				else if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "ObjectListName"))
				{
					int lastRepeatItemIdx = this.GetResourceMoveRequests().Rows.Count - 1;
					return this.GetResourceMoveRequests().Rows[lastRepeatItemIdx][2];
				}
				else if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "NumberOfObjects"))
				{
					int lastRepeatItemIdx = this.GetResourceMoveRequests().Rows.Count - 1;
					return this.GetResourceMoveRequests().Rows[lastRepeatItemIdx][4];
				}
			}
			return base.GetPropertyForLoad(propertyName, context);
		}
	}
}
